using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A resource of the job (labor, equipment, material, ...). Its unit costs are held per wage
	/// scale by <see cref="ResourceCost"/> objects, one value per cost category; the resource
	/// contributes only to the branch of the category tree of its type (and the branch's
	/// ancestors, so that the total is kept).
	/// </summary>
	[Serializable]
	public partial class Resource : BusinessObject
	{
		/// <summary>
		/// Default no-arg constructor - used by the factory's Init.
		/// </summary>
		protected internal Resource()
		{
		}

		protected internal Resource(Job job, int resourceType, string code, ResourceFactory factory) : base(job, factory)
		{
			BeginEdit();
			{
				SetColumnValueDirect("ResourceType", resourceType);
				SetColumnValueDirect("Code", code);
				SetColumnValueDirect("NumberOfScales", DefaultNumberOfScales);
			}
			EndEdit();
		}

		protected internal Resource(Job job, object[] columnValues, ResourceFactory factory) : base(job, columnValues, factory)
		{
		}

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
			SetColumnValueDirect("ProductivityFactor", 1.0);
			SetColumnValueDirect("NumberOfScales", DefaultNumberOfScales);
		}

		/// <summary>The number of wage scales a new resource of this kind starts with.</summary>
		protected virtual int DefaultNumberOfScales
		{
			get { return 1; }
		}

		#region Identity

		/// <summary>The kind of this resource, from the ResourceType column.</summary>
		public ResourceType ResourceTypeInfo
		{
			get { return ResourceFactory.GetResourceType(ResourceType); }
		}

		/// <summary>The human readable name of the resource's type ("Labor", "Owned Equipment", ...).</summary>
		public override string ReadableName
		{
			get { return ResourceTypeInfo?.Name ?? base.ReadableName; }
		}

		public string ResourceTypeString
		{
			get { return ReadableName; }
		}

		public override string ToString()
		{
			return Code;
		}

		public override Type GetRecordDialogControllerType()
		{
			return typeof(ResourceRecordDialogController);
		}

		/// <summary>
		/// The resource with the same code in the given job, or null.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			if (IsDeleted)
			{
				return null;
			}

			return ((ResourceFactory) mFactory).GetResource(job, Code);
		}

		public BusinessObject GetLikeInstance(Job job)
		{
			return GetLikeInstance(job, null);
		}

		#endregion

		#region Unit of measure and currency

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 999,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get { return GetColumnGuid("UnitOfMeasureUID"); }
			set { SetColumnValueDirect("UnitOfMeasureUID", value); }
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1000.15f,
			FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get { return GetColumnGuid("CurrencyUID"); }
			set { SetColumnValueDirect("CurrencyUID", value); }
		}

		#endregion

		#region Lookups

		public Account Account
		{
			get { return AccountFactory.GetFactory().GetAccount(mJob, AccountUID); }
		}

		public ResourceFile ResourceFile
		{
			get { return ResourceFileFactory.GetFactory().GetResourceFile(mJob, ResourceFileUID); }
		}

		public OrganizationalCategory OrganizationalCategory
		{
			get { return OrganizationalCategoryFactory.GetFactory().GetOrganizationalCategory(mJob, OrganizationalCategoryUID); }
		}

		public GeographicArea GeographicArea
		{
			get { return GeographicAreaFactory.GetFactory().GetGeographicArea(mJob, GeographicAreaUID); }
		}

		public WageZone WageZone
		{
			get { return WageZoneFactory.GetFactory().GetWageZone(mJob, WageZoneUID); }
		}

		public QuoteGroupTag QuoteGroup
		{
			get { return QuoteGroupUID == Guid.Empty ? null : QuoteGroupTagFactory.GetFactory().GetQuoteGroupTag(mJob, QuoteGroupUID); }
		}

		public CostDriver CostDriver
		{
			get { return CostDriverFactory.GetFactory().GetCostDriver(mJob, CostDriverUID); }
		}

		public CostCurve CostCurve
		{
			get { return CostCurveFactory.GetFactory().GetCostCurve(mJob, CostCurveUID); }
		}

		public UserTag Tag1
		{
			get { return UserTagFactory.GetFactory().GetUserTag(mJob, Tag1UID); }
		}

		public UserTag Tag2
		{
			get { return UserTagFactory.GetFactory().GetUserTag(mJob, Tag2UID); }
		}

		public UserTag Tag3
		{
			get { return UserTagFactory.GetFactory().GetUserTag(mJob, Tag3UID); }
		}

		public FuelCost FuelCost
		{
			get { return FuelCostUID == Guid.Empty ? null : FuelCostFactory.GetFactory().GetFuelCost(mJob, FuelCostUID); }
		}

		/// <summary>The name of the fuel's unit of measure, the unit the fuel consumption is given in.</summary>
		public string FuelTypeUnitOfMeasureName
		{
			get { return FuelCost?.UnitOfMeasure?.Name; }
		}

		/// <summary>The text the fuel account column shows.</summary>
		public string FuelAccountDescription
		{
			get { return FuelAccountUID == Guid.Empty ? null : GetColumnValueText("FuelAccountUID"); }
		}

		#endregion

		#region Kind dependent behaviour

		public virtual bool CanHaveWaste
		{
			get { return false; }
		}

		public virtual bool CanHaveProductivityFactor
		{
			get { return false; }
		}

		/// <summary>The cost category that the fuel of an equipment resource is costed in.</summary>
		public virtual string CostDataFuelFieldName
		{
			get { return null; }
		}

		/// <summary>The cost category that the maintenance labor of an equipment resource is costed in.</summary>
		public virtual string CostDataMaintenanceLaborFieldName
		{
			get { return null; }
		}

		/// <summary>
		/// Whether the category's cost is charged per period (not per hour) when a non-hourly period
		/// is enabled.
		/// </summary>
		public virtual bool IsPeriodTypeAwareCategory(CostCategory category)
		{
			return false;
		}

		/// <summary>
		/// The maintenance labor assembly the equipment uses: the job's default one when so set,
		/// else its own.
		/// </summary>
		public Guid ActualMaintenanceLaborAssemblyUID
		{
			get
			{
				if (!(this is IEquipmentResource))
				{
					return Guid.Empty;
				}

				if (UseDefaultMaintenanceLaborAssembly)
				{
					ResourceAssembly assembly = ResourceAssemblyFactory.GetFactory().GetJobDefaultMaintenanceLaborAssembly(mJob);
					return assembly == null ? Guid.Empty : assembly.UID;
				}

				return MaintenanceLaborAssemblyUID;
			}
		}

		#endregion

		#region Cost categories

		/// <summary>
		/// The categories this resource's costs go to, in index order: the branch of its type with
		/// the branch's ancestors; all categories for a type with no branch (or when the branch is not
		/// in the loaded tree).
		/// </summary>
		public ArrayList GetCostCategoriesContributedTo()
		{
			IList<CostCategory> all = CostCategoryManager.CostCategories;
			CostCategory root = null;
			string rootName = ResourceTypeInfo?.CostCategoryName;
			if (rootName != null)
			{
				root = CostCategoryManager.GetCostCategory(rootName);
			}

			if (root == null)
			{
				return new ArrayList(all.ToArray());
			}

			var categories = new List<CostCategory>();
			for (CostCategory parent = root.Parent; parent != null; parent = parent.Parent)
			{
				categories.Add(parent);
			}
			AddBranch(root, categories);

			return new ArrayList(categories.OrderBy(c => c.Index).ToArray());
		}

		private static void AddBranch(CostCategory category, List<CostCategory> categories)
		{
			categories.Add(category);
			foreach (CostCategory child in category.Children)
			{
				AddBranch(child, categories);
			}
		}

		/// <summary>The sorted indices of <see cref="GetCostCategoriesContributedTo"/> (searched with BinarySearch).</summary>
		internal List<int> mCostCatIndicesContributedTo
		{
			get { return GetCostCategoriesContributedTo().Cast<CostCategory>().Select(c => c.Index).ToList(); }
		}

		/// <summary>
		/// The category a flat billing rate goes to: the catch-all (Undefined ...) category of the
		/// resource's branch, else "Undefined Total".
		/// </summary>
		public int GetDefaultBillingRateCategoryIndex()
		{
			string rootName = ResourceTypeInfo?.CostCategoryName;
			CostCategory root = rootName == null ? null : CostCategoryManager.GetCostCategory(rootName);
			if (root != null)
			{
				return root.Other != null ? root.Other.Index : root.Index;
			}

			CostCategory other = CostCategoryManager.GetCostCategory("Undefined Total");
			return other == null ? 0 : other.Index;
		}

		#endregion

		#region Unit costs

		/// <summary>The cost record of the scale (1 based); null when the resource has none for it.</summary>
		public ResourceCost GetResourceCost(int scale)
		{
			if (scale < 1 || scale > NumberOfScales)
			{
				return null;
			}

			return ResourceCostFactory.GetFactory().GetResourceCost(mJob, this, scale);
		}

		/// <summary>The stored unit cost of a category at a scale (1 based).</summary>
		public UnitQuantity GetUnitCost(int scale, int categoryIndex)
		{
			ResourceCost cost = GetResourceCost(scale);
			double value = (cost == null) ? 0.0 : cost.UnitCost[categoryIndex];
			return new UnitQuantity(this, value, ViewDependentValueType.Stored);
		}

		/// <summary>The stored unit cost of a category, the scale given 0 based.</summary>
		public double GetResourceCostValue(int scaleIndex, int categoryIndex)
		{
			return GetUnitCost(scaleIndex + 1, categoryIndex).StoredValue;
		}

		public UnitQuantity UnitCostScale2
		{
			get { return GetUnitCost(2, 0); }
		}

		public UnitQuantity UnitCostScale3
		{
			get { return GetUnitCost(3, 0); }
		}

		/// <summary>
		/// The unit costs of all categories, weighted over the scales (weights as fractions, one per
		/// scale). With billing rates each scale's costs are raised by its markup percent; a scale
		/// with no cost but a billing rate puts that rate into the default billing category. The
		/// result is summarized (parents hold the sums of their children).
		/// </summary>
		public double[] GetCompositeUnitCosts(double[] scaleWeights, bool useBillingRates)
		{
			double[] costs = CostCategoryManager.CreateCostsArray();
			List<int> indices = mCostCatIndicesContributedTo;

			for (int scale = 1; scale <= NumberOfScales && scale <= scaleWeights.Length; scale++)
			{
				double weight = scaleWeights[scale - 1];
				ResourceCost cost = GetResourceCost(scale);
				if (weight == 0.0 || cost == null)
				{
					continue;
				}

				if (!useBillingRates || cost.UnitCost[0] != 0.0)
				{
					double multiplier = useBillingRates ? 1.0 + GetColumnDouble("BillingRateMarkupPercent" + scale) / 100.0 : 1.0;
					foreach (int index in indices)
					{
						costs[index] += cost.UnitCost[index] * weight * multiplier;
					}
				}
				else
				{
					costs[GetDefaultBillingRateCategoryIndex()] += GetColumnUnitQuantity("BillingRate" + scale).StoredValue * weight;
				}
			}

			CostCategoryManager.Summarize((double[]) costs.Clone(), costs);
			return costs;
		}

		/// <summary>The stored unit costs of one scale (1 based), a new array.</summary>
		public double[] GetStoredUnitCostValues(int scale, bool useBillingRates)
		{
			double[] weights = new double[Math.Max(scale, 3)];
			if (scale >= 1)
			{
				weights[scale - 1] = 1.0;
			}

			return GetCompositeUnitCosts(weights, useBillingRates);
		}

		public UnitQuantity[] GetUnitCosts(int scale, bool useBillingRates)
		{
			return GetStoredUnitCostValues(scale, useBillingRates)
				.Select(value => new UnitQuantity(this, value, ViewDependentValueType.Stored)).ToArray();
		}

		/// <summary>The unit costs of one scale (1 based) in the displayed unit and currency.</summary>
		public double[] GetDisplayedUnitCosts(int scale)
		{
			return GetStoredUnitCostValues(scale, false).Select(value => GetDisplayedUnitCostValue(value)).ToArray();
		}

		#endregion

		#region Changes of the cost records

		/// <summary>A unit cost of one scale was changed (ResourceCost's indexer).</summary>
		protected internal virtual void HandleUnitCostChanged(int scale, int categoryIndex, double newValue)
		{
		}

		/// <summary>An edit of the costs of one scale ends (before they are summarized).</summary>
		protected internal virtual void HandleCostEdited(int scale)
		{
		}

		protected internal virtual void HandleAmountDeterminantChanged(int scale, int index, double newValue)
		{
		}

		protected internal virtual void HandleBoolDeterminantChanged(int scale, int index, bool newValue)
		{
		}

		protected internal virtual void HandleGuidDeterminantChanged(int scale, int index, Guid newValue)
		{
		}

		/// <summary>Sums the cost records of all scales again.</summary>
		protected internal void SummarizeCosts()
		{
			for (int scale = 1; scale <= NumberOfScales; scale++)
			{
				GetResourceCost(scale)?.SummarizeCosts(true);
			}
		}

		/// <summary>
		/// Recalculates the billing rate, markup and markup percent of every scale from its unit cost
		/// (category 0), keeping the value its billing driver names.
		/// </summary>
		public void RefreshBillingInfo()
		{
			for (int scale = 1; scale <= NumberOfScales; scale++)
			{
				double cost = GetUnitCost(scale, 0).StoredValue;
				string rateColumn = "BillingRate" + scale;
				string markupColumn = "BillingRateMarkup" + scale;
				string percentColumn = "BillingRateMarkupPercent" + scale;
				double rate = GetColumnUnitQuantity(rateColumn).StoredValue;
				double markup = GetColumnUnitQuantity(markupColumn).StoredValue;
				double percent = GetColumnDouble(percentColumn);

				switch ((BillingInfoDrivers) GetColumnInt("BillingInfoDriver" + scale))
				{
					case BillingInfoDrivers.Rate:
						markup = rate - cost;
						percent = (cost == 0.0) ? 0.0 : markup / cost * 100.0;
						break;
					case BillingInfoDrivers.MarkupAmount:
						rate = cost + markup;
						percent = (cost == 0.0) ? 0.0 : markup / cost * 100.0;
						break;
					case BillingInfoDrivers.MarkupPercent:
						markup = cost * percent / 100.0;
						rate = cost + markup;
						break;
					default:
						// No driver: the rate is the cost.
						rate = cost;
						markup = 0.0;
						percent = 0.0;
						break;
				}

				SetColumnValueDirect(rateColumn, new UnitQuantity(this, rate, ViewDependentValueType.Stored));
				SetColumnValueDirect(markupColumn, new UnitQuantity(this, markup, ViewDependentValueType.Stored));
				SetColumnValueDirect(percentColumn, percent);
			}
		}

		#endregion
	}
}
