#region Using Directives

using System;
using System.Data;

using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

#endregion // Using Directives

namespace TalvoNix.CostItemServices 
{
	/// <summary>
	/// Represents a tax associated with a cost item that utilized a specific amount of an account.
	/// </summary>
	/// <seealso cref="TalvoNix.CostItemServices.TaxAddOn"/>
	public partial class TaxAddOn : BusinessObject
	{
		#region Constructors

		protected internal TaxAddOn()
		{
		}

		/// <summary>
		/// Constructor for a new instance of a TaxAddOn.
		/// </summary>
		/// <param name="job">Job/Database this instance will be attached to.</param>
		/// <param name="costItem"></param>
		/// <param name="description"></param>
		/// <param name="factory"></param>
		protected internal TaxAddOn(Job job, CostItem costItem, string description, TaxAddOnFactory factory)
			: base(job, factory)
		{
			base.SetColumnValueDirect("Description", description);
			Init(job, costItem, null);
		}

		/// <summary>
		/// Constructor for an existing instance of an TaxAddOn.
		/// </summary>
		/// <param name="job">Job/Database this instance will be attached to.</param>
		/// <param name="columnValues">Initial values for each of the columns of this object.</param>
		/// <param name="factory"></param>
		protected internal TaxAddOn(Job job, object[] columnValues, TaxAddOnFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#endregion // Constructors

		#region Public Methods

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues ();

			if (mFactory.DefaultParentBusinessObjects != null)
			{
				// A new add-on created through the grid takes its cost item from the first default
				// parent. That parent must be a BusinessTaxCostItem, or the cast in Init throws.
				Init(mJob, (CostItem) mFactory.DefaultParentBusinessObjects[0], null);
			}
		}

		private void Init(Job job, CostItem costItem, Account account)
		{
			// Only business-tax cost items can own add-ons. Any other CostItem throws
			// InvalidCastException here.
			CostItem = (BusinessTaxCostItem)costItem;
			// With no explicit account, the add-on uses the cost item's default account. Setting
			// AccountUID also notifies both the old and the new account of the utilization change.
			AccountUID = (account != null) ? account.UID : CostItem.DefaultAccountUID;
		}

		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			TaxAddOn newTaxAddOn = (TaxAddOn)base.CloneTo(job, isMove, out cloned, parentColumnName, newParent);
			// After cloning, the cost item and account are re-resolved in the target job, so the
			// add-on is tied to objects in that job.
			newTaxAddOn.Init(job, newTaxAddOn.CostItem, newTaxAddOn.Account);
			
			return newTaxAddOn;
		}
		
		/// <summary>
		/// Returns the type of the dialog that is used to interact with businesss objects of the type
		/// that this method is a member.
		/// </summary>
		/// <returns>The type used to display the dialog for business objects of the type this factory is responsible for.</returns>
		public override Type GetRecordDialogType()
		{
			return null;
		}

		public override BusinessObject CloneTo(Job job, bool isMove)
		{
			return base.CloneTo(job, isMove);
		}

		/// <summary>
		/// Establishes the rules that govern column changes before they are committed to the database.
		/// </summary>
		/// <param name="columnName">Particular column changing.</param>
		/// <param name="inputSource">Origin of change.</param>
		/// <param name="proposedValue">Proposed value that could be altered if rules require.</param>
		/// <param name="validationResult"></param>
		/// <returns>TRUE indicates to comit change.</returns>
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource,
			ref object proposedValue, ref ValidationResult validationResult)
		{
			if (columnName == "Rate")
			{
				// Rate is a percent. For example, 12.5 means 12.5%. Each rate must stay within -90
				// to 90 inclusive.
				double rateRequest = (double) proposedValue;
				if (rateRequest < -90 || rateRequest > 90)
				{
					validationResult.AddError(columnName, 
						GetHumanReadableName(columnName),
						UIContent.PricePercentAddOnRateRange);
					return false;
				}
				
				double totalRates = 0.0;
				TaxAddOnFactory factory = (TaxAddOnFactory) mFactory;
				// The sum uses the proposed value in place of this add-on's stored rate. For
				// example, if the others sum to 80 and the request is 15, the total is 95, which
				// is over 90 and rejected. Only the upper total bound is checked. A negative total
				// is not limited here.
				foreach (TaxAddOn tao in factory.GetTaxAddOns(mJob, CostItem))
				{
					if (tao != this)
					{
						totalRates += tao.Rate;
					}
					else
					{
						totalRates += rateRequest;
					}
				}
				if (totalRates > 90)
				{
					validationResult.AddError(columnName,
						GetHumanReadableName(columnName),
						UIContent.PricePercentAddOnRateTotal);
					return false;
				}
			}

			return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
		}

		#endregion // Public Methods

		#region DatabaseColumn implemented properties

		[DatabaseColumn("CostItemUID",
			 System.Data.SqlDbType.UniqueIdentifier,
			 BytesCount.GuidByteSize,
			 FactoryName = "TalvoNix.CostItemServices.CostItemFactory",
			 IsOwner = true
			 )]
		public Guid CostItemUID
		{
			get { return GetColumnGuid("CostItemUID"); }
			set { SetColumnValueDirect("CostItemUID", ConvertGuid(value)); }
		}

		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, BytesCount.GuidByteSize,
			 FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
			 PickRegisterImageName = "FoundationSetupData.svg",
			 IsPickSettingColumnValue = true,
			 HumanReadableIndex = 3.0f
			 )]
		public Guid AccountUID
		{
			get { return GetColumnGuid("AccountUID"); }
			set
			{
				Guid oldAccountUid = AccountUID;
				SetColumnValueDirect("AccountUID", ConvertGuid(value));
				Guid newAccountUid = AccountUID;

				if (oldAccountUid != Guid.Empty)
				{
					// GetAccount is assumed to find the old account. A UID that does not resolve
					// would make this throw.
					AccountFactory.GetFactory().GetAccount(mJob, oldAccountUid).OnUtilizationUpdated(false, true);
				}
				if (newAccountUid != Guid.Empty)
				{
					AccountFactory.GetFactory().GetAccount(mJob, newAccountUid).OnUtilizationUpdated(false, true);
				}
			}
		}

		public Account Account
		{
			get
			{
				return AccountFactory.GetFactory().GetAccount(mJob, AccountUID);
			}
		}

		#endregion DatabaseColumn implemented properties

		#region DatabaseColumn virtual properties

		private BusinessTaxCostItem mCostItem;
		public BusinessTaxCostItem CostItem
		{
			get
			{
				if (mCostItem == null)
				{
					// The cost item is cached on first read. The setter clears the cache so the
					// next read reloads it from CostItemUID.
					mCostItem = (BusinessTaxCostItem) CostItemFactory.GetFactory().GetCostItem(mJob, CostItemUID);
				}

				return mCostItem;
			}
			set
			{
				CostItem tmpCostItem = CostItem;
				if (value == null)
				{
					CostItemUID = Guid.Empty;
				}
				else if (value.JobAttachedTo == mJob)
				{
					CostItemUID = value.UID;
				}

				// reset our internal cache var 
				mCostItem = null;
			}
		}

		public override BusinessObject GetCurrencyProvider(string columnName)
		{
			return CostItem;
		}

		protected override object[] DeleteEx(object caller)
		{
			// The owners are captured before the delete so PostDelete can still refresh them once
			// the row is gone.
			return new object[] { CostItem, Account };
		}

		protected override void PostDelete(object caller, object[] args)
		{
			CostItem costItem = (CostItem)args[0];
			// An owner deleted in the same operation is not recalculated.
			if (costItem != null && !costItem.IsDeleted)
			{
				costItem.SetCostsDirty();
			}

			Account account = (Account)args[1];
			if (account != null && !account.IsDeleted)
			{
				account.OnUtilizationUpdated(false, true);
			}
		}

		#endregion DatabaseColumn virtual properties

		#region DatabaseColumn attributed properties

		[DatabaseColumn("Description", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 1.0f)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("Rate", System.Data.SqlDbType.Float, BytesCount.DoubleByteSize,
			HumanReadableIndex = 2.0f, DecimalPrecision = DecimalPrecision.Three,
			FieldFormat = FieldFormat.Percent
			 )]
		public double Rate
		{
			get { return GetColumnDouble("Rate"); }
			set 
			{
				// The cost item is only told of the change when the column value actually changed.
				if (SetColumnValueDirect("Rate", value))
				{
					CostItem.HandleTaxAddOnChanged();
				}
			}
		}

		[DatabaseColumn("TotalCost", System.Data.SqlDbType.Float, BytesCount.DoubleByteSize, IsReadOnly = true, IsDatabaseColumn = false)]
		[ViewDependentColumn("TotalCost", ViewDependency.Currency)]
		public double TotalCost
		{
			get 
			{
				PBSItem tp = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.TargetPrice);
				if (tp != null)
				{
					// The cost is a percentage of the job's predefined target-price item. For
					// example, a target price of 200,000 at rate 5 gives 10,000. Without a
					// target-price item the cost is 0.
					return tp.TotalCost * Rate / 100.0;
				}
				else
				{
					return 0.0;
				}
			}
		}

		public double[] GetTotalCosts()
		{
			double[] totalCosts = new double[CostCategoryManager.NumberOfCostCategories];
			// The cost goes only into the business-tax category slot. Summarize then fills the
			// other entries of the array from that.
			totalCosts[CostItem.BusinessTaxCategoryIndex] = this.TotalCost;

			CostCategoryManager.Summarize(totalCosts);

			return totalCosts;
		}

		public virtual Guid GetUtilizationAccountUID()
		{
			Guid accountUid = AccountUID;
			if (accountUid != Guid.Empty)
			{
				return accountUid;
			}

			// An empty AccountUID falls back to the cost item's default account, matching Init.
			return CostItem.DefaultAccountUID;
		}

		[DatabaseColumn("IsActiveCostSource", System.Data.SqlDbType.Bit, BytesCount.BoolByteSize, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool IsActiveCostSource
		{
			get
			{
				CostItem costItem = CostItem;
				return (costItem != null) ? costItem.IsLeaf && costItem.CostSource != null && costItem.CostSource.IsDetail : false;
			}
		}

		/// <summary>
		/// Last Changed.
		/// </summary>
		[DatabaseColumn("LastChanged", System.Data.SqlDbType.DateTime, BytesCount.DateTimeByteSize,
			 IsDateDefaultNow = true)]
		public DateTime LastChanged
		{
			get { return GetColumnDateTime("LastChanged"); }
			// The timestamp is stored as UTC.
			set { SetColumnValueDirect("LastChanged", value.ToUniversalTime()); }
		}

		/// <summary>
		/// Last Changed By.
		/// </summary>
		[DatabaseColumn("LastChangedBy", System.Data.SqlDbType.NVarChar, 50)]
		public string LastChangedBy
		{
			get { return GetColumnString("LastChangedBy"); }
			set { SetColumnValueDirect("LastChangedBy", value); }
		}

		/// <summary>
		/// Uid of the currency used to express costs pertaining to business objects of this type.
		/// </summary>
		[DatabaseColumn("CurrencyUID",
			 System.Data.SqlDbType.UniqueIdentifier,
			 BytesCount.GuidByteSize,
			 FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
			 IsDatabaseColumn = false,
			 IsNullAllowed = false,
			 IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get
			{
				// Currency always follows the owning cost item. This throws if the add-on has no
				// cost item.
				return CostItem.CurrencyUID;
			}
		}
		#endregion // DatabaseColumn attributed properties

		#region BusinessObject Overrides

		public override string ToString()
		{
			if (CostItem != null)
			{
				return string.Format("{0} '{1}' on {2}", ReadableName, Description, CostItem);
			}
			else
			{
				return string.Format("{0} '{1}'", ReadableName, Description);
			}
		}

		/// <summary>
		/// Sets the last changed by and last changed time fields for this object as well as
		/// those that are dependent upon it. For a TaxAddOn, this means its CostItem.
		/// </summary>
		/// <param name="userName">Name of user to mark this object as changed by.</param>
		/// <param name="time">Time of change.</param>
		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			base.UpdateSecurityFields(userName, time);

			if (CostItem != null)
			{
				// A change to an add-on also stamps its owning cost item as changed.
				CostItem.UpdateSecurityFields(userName, time);
			}
		}
		
		#endregion // BusinessObject Overrides
	}
}
