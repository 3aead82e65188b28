/*
 * EmploymentCost stores a resource employment's unit costs for each of 103 cost categories at a
 * given scale, along with a billing rate, a markup and a markup percent derived from those costs.
 * The cost columns sit under generated names of the form prefix plus index. CacheValues must build
 * those names before GetUnitCost or SetUnitCost can resolve a column. The owning
 * ResourceEmployment is kept as a column UID and loaded lazily. It also supplies the unit of
 * measure and currency for the view-dependent columns. SetBillingInfo treats one billing field as
 * the driver and recomputes the other two from the category 0 unit cost.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using System.Linq;

namespace TalvoNix.CostItemServices
{
	[Serializable]
	public class EmploymentCost : BusinessObject
	{
		/// <summary>
		/// Sets the size of the shared column-name array, so valid unit-cost indexes run from 0 to
		/// 102.
		/// </summary>
		private const int NumberOfCategories = 103;
		#region Constructors
		
		protected internal EmploymentCost()
		{
		}

		#endregion // Constructors

		#region Protected Helper Methods

		protected override void Dispose()
		{
            // Drops only the cached reference; if the UID column is still set, the
            // ResourceEmployment getter would load it again.
            mResourceEmployment = null;
            base.Dispose();
		}

		protected internal EmploymentCost( Job job, EmploymentCostFactory factory )
			: base( job, factory )
		{
		}
		
		/// <summary>
		/// Creating a cost through this constructor flags the employment so that its cost overrides
		/// the resource's own cost. The setter also writes the employment's UID into the owner
		/// column.
		/// </summary>
		protected internal EmploymentCost( Job job, ResourceEmployment employment, int scale, EmploymentCostFactory factory )
			: base( job, factory )
		{
			this.ResourceEmployment = employment;
			this.ResourceEmployment.OverridesResourceCost = true;
			this.Scale = scale;
		}

		protected internal EmploymentCost( Job job, object[] columnValues, EmploymentCostFactory factory )
			: base( job, columnValues, factory )
		{
		}

		public override Type GetRecordDialogType() { return null; }

		/// <summary>
		/// Finds the matching cost in another job by first mapping the employment, then picking
		/// that employment's cost with the same Scale. Returns null if overwrite is not allowed, if
		/// no employment maps across, or if no cost has that scale.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			EmploymentCost answer = null;
			if (this.AllowCloneOverwrite)
			{
				ResourceEmployment employment = (ResourceEmployment)this.ResourceEmployment.GetLikeInstance(job, parent);

				if (employment != null)
				{
					answer = EmploymentCostFactory.GetFactory().GetEmploymentCosts(job, employment).OfType<EmploymentCost>().Where(x => x.Scale == this.Scale).FirstOrDefault();
				}
			}
			return answer;
		}

		public override Boolean AllowCloneOverwrite
		{
			// A cost with no employment can never be overwritten on clone.
			get { return this.ResourceEmployment != null && this.ResourceEmployment.AllowCloneOverwrite; }
		}
		#endregion

		#region BusinessObject Overrides
		/// <summary>
		/// The name array is static, so it is built once for all instances, giving "_UnitCost@0"
		/// through "_UnitCost@102".
		/// </summary>
		protected override void CacheValues()
		{
			// Cost Values
			if (mUnitCostColumnNames == null)
			{
				mUnitCostColumnNames = new string[NumberOfCategories];

				for (int i = 0; i < NumberOfCategories; i++)
				{
					mUnitCostColumnNames[i] = _UnitCost_ + i;
				}
			}
		}

		protected override void StoreCachedValues()
		{
		}

		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// Every per-category cost column shares this prefix; the category index comes from the
			// column info rather than from parsing the name.
			if (columnName.StartsWith(_UnitCost_))
			{
				return GetDisplayedUnitCostValue(GetUnitCost(info.mIndex));
			}
			return base.GetDisplayColumnValueEx(info, columnName);
		}

		public override BusinessObject DefaultUnitOfMeasureProvider
		{
			get
			{
				// Unit-cost and billing columns are converted using the employment's unit of
				// measure and currency.
				return this.ResourceEmployment;
			}
		}

		public override BusinessObject DefaultCurrencyProvider
		{
			get
			{
				return this.ResourceEmployment;
			}
		}
		#endregion

		#region Unit Costs per Cost Category
		[DatabaseColumn(_UnitCost_, SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories)]
		[ViewDependentColumn(_UnitCost_, ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true, NumberOfIndices = NumberOfCategories)]
		public double GetUnitCost( int index )
		{
			// Needs CacheValues to have filled the name array. An index outside 0–102 throws
			// IndexOutOfRangeException.
			return GetColumnDouble( mUnitCostColumnNames[index] );
		}

		public void SetUnitCost( int index, double newValue )
		{
			SetColumnValueDirect( mUnitCostColumnNames[index], newValue );
		}
		
		
		public ResourceEmployment ResourceEmployment
		{
			get
			{
				// The lookup runs only while nothing is cached and the UID is set. An empty UID
				// yields null, and so does a lookup that does not return a ResourceEmployment.
				if (mResourceEmployment == null && this.ResourceEmploymentUID != Guid.Empty)
				{
					mResourceEmployment = EmploymentFactory.GetFactory().GetEmployment(mJob, this.ResourceEmploymentUID) as ResourceEmployment;
				}
				return mResourceEmployment;
			}
			set
			{
				mResourceEmployment = value;
				if (value == null)
				{
					// Clearing the employment also clears the stored owner UID, so the getter
					// cannot reload a stale one.
					this.ResourceEmploymentUID = Guid.Empty;
				}
				else
				{
					this.ResourceEmploymentUID = value.UID;
				}
			}
		}

		[DatabaseColumn(_ResourceEmploymentUID, SqlDbType.UniqueIdentifier, 16, FactoryName = _EmploymentFactory, IsOwner = true)]
		public Guid ResourceEmploymentUID
		{
			get { return GetColumnGuid(_ResourceEmploymentUID); }
			set { SetColumnValueDirect(_ResourceEmploymentUID, ConvertGuid(value)); }
		}

		[DatabaseColumn(_Scale, SqlDbType.Int, 4)]
		public Int32 Scale
		{
			get { return GetColumnInt( _Scale ); }
			set { SetColumnValueDirect( _Scale, value ); }
		}

		public override Boolean UseSnapshots
		{
			get { return true; }
		}

		public Double[] GetDisplayedUnitCosts( int scale )
		{
			// The array length comes from CostCategoryManager, and each slot is converted to its
			// displayed value.
			double[] unitCosts = CostCategoryManager.CreateCostsArray();
			for( int i=0; i < unitCosts.Length; i++ )
				unitCosts[i] = GetDisplayedUnitCostValue( GetUnitCost( i ) );
			return unitCosts;
		}
		#endregion

		[DatabaseColumn(_BillingRate, SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn(_BillingRate, ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BillingRate
		{
			get { return GetColumnUnitQuantity(_BillingRate); }
			set { SetColumnValueDirect(_BillingRate, value); }
		}

		[DatabaseColumn(_BillingRateMarkup, SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn(_BillingRateMarkup, ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BillingRateMarkup
		{
			get { return GetColumnUnitQuantity(_BillingRateMarkup); }
			set { SetColumnValueDirect(_BillingRateMarkup, value); }
		}

		[DatabaseColumn(_BillingRateMarkupPercent, SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, DecimalPrecision = DecimalPrecision.Five, IsDisplayedInLookUpEdit = false)]
		public Double BillingRateMarkupPercent
		{
			get { return GetColumnDouble(_BillingRateMarkupPercent); }
			set { SetColumnValueDirect(_BillingRateMarkupPercent, value); }
		}

		[DatabaseColumn(_BillingInfoDriver, SqlDbType.Int, 4, IsEnumeration = true)]
		public Int32 BillingInfoDriver
		{
			get { return GetColumnInt(_BillingInfoDriver); }
			set { SetColumnValueDirect(_BillingInfoDriver, value); }
		}

		internal void RefreshBillingInfo()
		{
			// Replays the stored driver without a new value, so the dependent billing fields
			// follow the current unit cost.
			SetBillingInfo((BillingInfoDrivers)this.BillingInfoDriver, null);
		}

		/// <summary>
		/// The driver names the authoritative field, and a non-null columnValue is written to it
		/// first. For example, with a unit cost of 50, a Rate of 60 gives a markup of 10 and 20
		/// percent. A MarkupPercent of 20 gives a markup of 10 and a rate of 60.
		/// </summary>
		internal void SetBillingInfo(BillingInfoDrivers driver, Object columnValue)
		{
			// The guard runs before the batch is opened, so a wrong-thread call changes nothing.
			if (!BusinessObjectFactory.IsBusinessObjectThread)
			{
				throw ( new ApplicationException("Attempt to call Resource.SetBillingInfo() from non-BO thread") );
			}
			mFactory.BeginBatchOperation(mJob);

			String rateColumn = _BillingRate;
			String markupColumn = _BillingRateMarkup;
			String markupPercentColumn = _BillingRateMarkupPercent;

			// Billing is always based on the category 0 unit cost, taken as a stored rather than a
			// displayed value.
			UnitQuantity unitCost = new UnitQuantity(this, this.GetUnitCost(0), ViewDependentValueType.Stored);

			switch (driver)
			{
				case BillingInfoDrivers.None:
					// With no driver, the rate equals the unit cost, so the markup and the percent
					// both come out as zero.
					UnitQuantity rate = (UnitQuantity)unitCost.Clone();
					UnitQuantity markup = rate - unitCost;
					// A zero unit cost gives a percent of 0 instead of dividing by zero; the other
					// branches use the same guard.
					double markupPercent = (unitCost.StoredValue == 0d) ? 0d : (Quantity)markup / (Quantity)unitCost * 100d;

					base.SetColumnValueDirect(rateColumn, rate);
					base.SetColumnValueDirect(markupColumn, markup);
					base.SetColumnValueDirect(markupPercentColumn, markupPercent);
					break;
				case BillingInfoDrivers.MarkupAmount:
					if (columnValue != null)
					{
						base.SetColumnValueDirect(markupColumn, columnValue);
					}
					UnitQuantity tempMarkup = base.GetColumnUnitQuantity(markupColumn);

					// The rate is the markup plus the unit cost, e.g. 10 + 50 = 60.
					UnitQuantity tempRate = (tempMarkup + unitCost);
					double tempMarkupPercent = (unitCost.StoredValue == 0d) ? 0d : (Quantity)tempMarkup / (Quantity)unitCost * 100d;
					
					base.SetColumnValueDirect(rateColumn, tempRate);
					base.SetColumnValueDirect(markupPercentColumn, tempMarkupPercent);
					break;
				case BillingInfoDrivers.Rate:
					if (columnValue != null)
					{
						base.SetColumnValueDirect(rateColumn, columnValue);
					}
					UnitQuantity tempRate2 = base.GetColumnUnitQuantity(rateColumn);

					// The markup is the rate minus the unit cost, so a rate below cost gives a
					// negative markup and percent.
					UnitQuantity tempMarkup2 = tempRate2 - unitCost;
					double tempMarkupPercent2 = (unitCost.StoredValue == 0d) ? 0d : (Quantity)tempMarkup2 / (Quantity)unitCost * 100d;
					base.SetColumnValueDirect(markupColumn, tempMarkup2);
					base.SetColumnValueDirect(markupPercentColumn, tempMarkupPercent2);
					break;
				case BillingInfoDrivers.MarkupPercent:
					if (columnValue != null)
					{
						base.SetColumnValueDirect(markupPercentColumn, columnValue);
					}
					double tempPct = base.GetColumnDouble(markupPercentColumn);

					// The percent is stored as a whole-number percentage, so 20 means 0.2 of the
					// unit cost.
					UnitQuantity tempMarkup3 = unitCost * (tempPct / 100d);
					UnitQuantity tempRate3 = tempMarkup3 + unitCost;
					base.SetColumnValueDirect(rateColumn, tempRate3);
					base.SetColumnValueDirect(markupColumn, tempMarkup3);
					break;
			}
			// Saving the driver lets RefreshBillingInfo repeat the same calculation later.
			BillingInfoDriver = (int)driver;
			mFactory.EndBatchOperation(mJob);
		}
		#region Member Variables
		/// <summary>
		/// The category index is appended to this prefix to form each unit-cost column name.
		/// </summary>
		private const string _UnitCost_ = "_UnitCost@";

		private ResourceEmployment mResourceEmployment;

		private const string _ResourceEmploymentUID = "ResourceEmploymentUID";
        private const string _BillingRate = "BillingRate";
        private const string _BillingRateMarkup = "BillingRateMarkup";
        private const string _BillingRateMarkupPercent = "BillingRateMarkupPercent";
        private const string _BillingInfoDriver = "BillingInfoDriver";

		private const string _Scale = "Scale";

		/// <summary>
		/// Named in the owner column's attribute as the factory for the referenced employment.
		/// </summary>
		private const string _EmploymentFactory = "TalvoNix.CostItemServices.EmploymentFactory";

		// Database Column related
		private static string[] mUnitCostColumnNames;
		#endregion
	}
}
