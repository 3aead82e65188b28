/*
 * A change-detail row that ties one change to one pay-item budget item and holds the quantity,
 * take-off quantity, unit-price and total-price deltas for that item. Most displayed columns are
 * not stored: they are read from the budget item and the change, both fetched lazily by UID and
 * cached. The editable delta setters keep one another consistent inside a BatchHelper and then ask
 * the change to recalculate. When the row owns its pay item, deleting it passes the budget item
 * from DeleteEx to PostDelete, and undeleting it also restores the item's pay item candidate.
 */
using System;
using System.Data;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.Budget.GUI;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Budget
{
	[ Serializable ]
	public class ContractChangeDetail : BusinessObject
	{
		/// <summary>
		/// Cached change, refetched by the Change getter whenever it is null or its UID no longer
		/// matches ChangeUID.
		/// </summary>
		private Change mChange = null;
		/// <summary>
		/// Cached budget item, refetched by the BudgetItem getter whenever it is null or its UID no
		/// longer matches BudgetItemUID.
		/// </summary>
		private PayItemBudgetItem mBudgetItem = null;

		protected internal ContractChangeDetail()
		{

		}

		/// <summary>
		/// Builds a detail from column values already loaded for it.
		/// </summary>
		protected internal ContractChangeDetail( Job job, object[] columnValues, ContractChangeDetailFactory factory ) :
			base( job, columnValues, factory )
		{
		}

		/// <summary>
		/// Builds a new detail for a change; change must not be null. An owning detail whose budget
		/// item has a current pay item starts with that item's original pay quantity, forecast
		/// quantity and total price as its deltas.
		/// </summary>
		public ContractChangeDetail( Job job, Change change, PayItemBudgetItem budgetItem, bool isPayItemOwner, ContractChangeDetailFactory factory ) :
			base( job, factory )
		{
			this.ChangeUID = change.UID;
			this.IsPayItemOwner = isPayItemOwner;

			if( budgetItem != null )
			{
				this.BudgetItemUID = budgetItem.UID;

				if( this.IsPayItemOwner )
				{
					var payItem = budgetItem.CurrentPayItem;

					if( payItem != null )
					{
						SetColumnValueDirect( "QuantityChange", new Quantity( this, payItem.OriginalPayQuantity ) );
						SetColumnValueDirect( "TakeOffQuantityChange", new Quantity( this, payItem.OriginalForecastQuantity ) );
						SetColumnValueDirect( "TotalPriceChange", payItem.TotalPrice );
					}
				}
			}
		}

		/// <summary>
		/// Drops both cached references before the base disposal runs.
		/// </summary>
		protected override void Dispose()
		{
			mChange = null;
			mBudgetItem = null;
			base.Dispose();
		}

		/// <summary>
		/// The returned array reaches PostDelete as args. It carries the budget item only for an
		/// owning row whose item is neither deleted nor already being deleted; otherwise null is
		/// returned and PostDelete does nothing.
		/// </summary>
		protected override object[] DeleteEx( object caller )
		{
			if( this.IsPayItemOwner && this.BudgetItem != null && !this.BudgetItem.IsDeleted && !this.BudgetItem.IsDeleting )
			{
				return new object[] { this.BudgetItem };
			}

			return null;
		}

		/// <summary>
		/// Deletes the budget item handed on by DeleteEx, with this detail as caller, but only
		/// while that item is still pending and not deleted or being deleted.
		/// </summary>
		protected override void PostDelete( object caller, object[] args )
		{
			if( args != null && args.Length != 0 )
			{
				var budgetItem = args[ 0 ] as PayItemBudgetItem;

				if( budgetItem != null && !budgetItem.IsDeleted && !budgetItem.IsDeleting && budgetItem.IsPending )
				{
					budgetItem.Delete( this );
				}
			}
		}

		/// <summary>
		/// Limits the budget items offered for BudgetItemUID to leaf items; other columns use the
		/// base filter.
		/// </summary>
		public override Filter GetValidChoicesFilter( ColumnInfo columnInfo )
		{
			if( columnInfo.mColumnName == "BudgetItemUID" )
			{
				var filter = new Filter();
				filter.AddCondition( "IsLeaf", Condition.OperatorType.EQUAL, true );
				return filter;
			}

			return base.GetValidChoicesFilter( columnInfo );
		}

		/// <summary>
		/// Opens the record dialog on the budget item's current pay item, so a budget item must be
		/// set.
		/// </summary>
		public override BusinessObject GetRecordDialogBusinessObject()
		{
			return this.BudgetItem.CurrentPayItem as BusinessObject;
		}

		/// <summary>
		/// A budget item that has no pay item yet is shown in the candidate dialog instead.
		/// </summary>
		public override Type GetRecordDialogType()
		{
			if( this.BudgetItem.PayItem == null )
			{
				return typeof( PayItemCandidateRecordDialog );
			}

			return typeof( PayItemRecordDialog );
		}

		#region Columns

		/// <summary>
		/// Stored link to the owning change; Change resolves it.
		/// </summary>
		[ DatabaseColumn( "ChangeUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.Budget.ChangeFactory", IsNullAllowed = false, IsOwner = true ) ]
		public Guid ChangeUID
		{
			get { return GetColumnGuid( "ChangeUID" ); }
			set { SetColumnValueDirect( "ChangeUID", value ); }
		}

		[ DatabaseColumn( "PositionCode", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 1.0f, Fixed = FixedColumn.Left ) ]
		public string PositionCode => this.BudgetItem?.PositionCode;

		/// <summary>
		/// Stored link to the budget item; every computed column below reads from the item it
		/// points to.
		/// </summary>
		[ DatabaseColumn( "BudgetItemUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1.1f, Fixed = FixedColumn.Left, FactoryName = "TalvoNix.PayItemServices.Budget.PayItemBudgetItemFactory", IsOwner = true, PickRegisterImageName = "PayItems.svg", IsPickSettingColumnValue = true ) ]
		public Guid BudgetItemUID
		{
			get { return GetColumnGuid( "BudgetItemUID" ); }

			set
			{
				// The derived columns are refreshed only when the setter reports that the stored
				// value changed. The total is recomputed from the new item's unit price, and
				// change events are raised for each column that now reads from a different item,
				// all inside one batch.
				if( SetColumnValueDirect( "BudgetItemUID", value ) )
				{
					using( new BatchHelper( mJob, mFactory ) )
					{
						SetColumnValueDirect( "TotalPriceChange", QuantityChange * UnitPrice );

						OnBusinessObjectUpdated( "Description", this.Description );
						OnBusinessObjectUpdated( "LineID", this.LineID );
						OnBusinessObjectUpdated( "AccountUID", this.AccountUID );
						OnBusinessObjectUpdated( "UserTag1UID", this.UserTag1UID );
						OnBusinessObjectUpdated( "UserTag2UID", this.UserTag2UID );
						OnBusinessObjectUpdated( "UserTag3UID", this.UserTag3UID );
						OnBusinessObjectUpdated( "UnitPrice", this.UnitPrice );
						OnBusinessObjectUpdated( "UnitOfMeasureUID", this.UnitOfMeasureUID );
						OnBusinessObjectUpdated( "AlternateUnitOfMeasureUID", this.AlternateUnitOfMeasureUID );
						OnBusinessObjectUpdated( "CurrencyUID", this.CurrencyUID );
					}
				}
			}
		}

		[ DatabaseColumn( "Description", SqlDbType.NVarChar, 5000, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 1.2f, Fixed = FixedColumn.Left, UseMemoEditor = false ) ]
		public string Description => this.BudgetItem?.Description;

		[ DatabaseColumn( "LineID", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 1.3f ) ]
		public string LineID => this.BudgetItem?.LineID;

		[ DatabaseColumn( "QuantityChange", SqlDbType.Float, 8, HumanReadableIndex = 2.0f, DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true ) ]
		[ ViewDependentColumn( "QuantityChange", ViewDependency.UnitOfMeasure ) ]
		public Quantity QuantityChange
		{
			get { return GetColumnQuantity( "QuantityChange" ); }
			// Accepted only for contract changes. The total follows as quantity times unit price,
			// e.g. 10 × 4.5 = 45.
			set
			{
				using( new BatchHelper( mJob, mFactory ) )
				{
					if( IsContractChange && SetColumnValueDirect( "QuantityChange", value ) )
					{
						SetColumnValueDirect( "TotalPriceChange", QuantityChange * UnitPrice );
						Change.RequestCalculation();
					}
				}
			}
		}

		[ DatabaseColumn( "TakeOffQuantityChange", SqlDbType.Float, 8, HumanReadableIndex = 7.0f, DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true ) ]
		[ ViewDependentColumn( "TakeOffQuantityChange", ViewDependency.UnitOfMeasure ) ]
		public Quantity TakeOffQuantityChange
		{
			get { return GetColumnQuantity( "TakeOffQuantityChange" ); }
			// Affects no price column; it only triggers a recalculation of the change.
			set
			{
				using( new BatchHelper( mJob, mFactory ) )
				{
					if( SetColumnValueDirect( "TakeOffQuantityChange", value ) )
					{
						Change.RequestCalculation();
					}
				}
			}
		}

		[ DatabaseColumn( "PayItemQuantity", SqlDbType.Float, 8, HumanReadableIndex = 2.1f, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two ) ]
		[ ViewDependentColumn( "PayItemQuantity", ViewDependency.UnitOfMeasure ) ]
		public Quantity PayItemQuantity
		{
			// Zero while the budget item is missing or still pending, otherwise the item's
			// original pay quantity.
			get
			{
				return this.BudgetItem == null || this.BudgetItem.IsPending ?
					ZeroQuantityObject : this.BudgetItem.OriginalPayQuantity;
			}
		}

		[ DatabaseColumn( "TakeOffQuantity", SqlDbType.Float, 8, HumanReadableIndex = 7.1f, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two ) ]
		[ ViewDependentColumn( "TakeOffQuantity", ViewDependency.UnitOfMeasure ) ]
		public Quantity TakeOffQuantity
		{
			// Zero while the budget item is missing or still pending, otherwise the item's
			// original forecast quantity.
			get
			{
				return this.BudgetItem == null || this.BudgetItem.IsPending ?
					ZeroQuantityObject : this.BudgetItem.OriginalForecastQuantity;
			}
		}

		[ DatabaseColumn( "UnitPriceChange", SqlDbType.Float, 8, HumanReadableIndex = 3.99f, FieldFormat = FieldFormat.Currency ) ]
		[ ViewDependentColumn( "UnitPriceChange", ViewDependency.Unit, IsUnitValue = true ) ]
		public UnitQuantity UnitPriceChange
		{
			get { return GetColumnUnitQuantity( "UnitPriceChange" ); }
			// Values are compared as quantities, so an unchanged price does nothing. Only contract
			// unit-price changes store it, and the total becomes the new price times the full
			// quantity, e.g. 2 × (100 + 20) = 240.
			set
			{
				if( (Quantity)value != (Quantity)UnitPriceChange )
				{
					using( new BatchHelper( mJob, mFactory ) )
					{
						if( IsContractUnitPriceChange && SetColumnValueDirect( "UnitPriceChange", value ) )
						{
							SetColumnValueDirect( "TotalPriceChange", value * ( PayItemQuantity + QuantityChange ) );
							Change.RequestCalculation();
						}
					}
				}
			}
		}


		[ DatabaseColumn( "UnitPrice", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 4.0f, FieldFormat = FieldFormat.Currency ) ]
		[ ViewDependentColumn( "UnitPrice", ViewDependency.Unit, IsUnitValue = true ) ]
		public UnitQuantity UnitPrice => this.BudgetItem == null ? ZeroUnitQuantityObject : this.BudgetItem.UnitPrice;

		[ DatabaseColumn( "TotalPriceChange", SqlDbType.Float, 8, HumanReadableIndex = 5.0f, DecimalPrecision = 0, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}" ) ]
		[ ViewDependentColumn( "TotalPriceChange", ViewDependency.UnconvertedValue ) ]
		public double TotalPriceChange
		{
			get { return GetColumnDouble( "TotalPriceChange" ); }
			// Once the stored total changes, the other delta is derived from it, depending on the
			// kind of change, and the change is recalculated.
			set
			{
				using( new BatchHelper( mJob, mFactory ) )
				{
					if( SetColumnValueDirect( "TotalPriceChange", value ) )
					{
						if( IsContractChange )
						{
							// A zero total with a nonzero price gives a zero quantity. A nonzero
							// total with a zero price also gives zero, because nothing can be
							// divided. Otherwise the quantity is total divided by price, e.g. 45 /
							// 4.5 = 10. A zero total with a zero price leaves the quantity
							// untouched.
							if( IsZero( TotalPriceChange ) && !IsZero( UnitPrice ) )
							{
								SetColumnValueDirect( "QuantityChange", ZeroQuantityObject );
							}
							else if( !IsZero( TotalPriceChange ) && IsZero( UnitPrice ) )
							{
								SetColumnValueDirect( "QuantityChange", ZeroQuantityObject );
							}
							else if( !IsZero( UnitPrice ) )
							{
								SetColumnValueDirect( "QuantityChange", TotalPriceChange / UnitPrice );
							}
						}
						else if( IsContractUnitPriceChange )
						{
							// Spreads the total over the full quantity, e.g. 240 / (100 + 20)
							// gives a unit price change of 2.
							SetColumnValueDirect( "UnitPriceChange", value / ( PayItemQuantity + QuantityChange ) );
							Change.RequestCalculation();
						}

						Change.RequestCalculation();
					}
				}
			}
		}

		[ DatabaseColumn( "PayItemTotalPrice", SqlDbType.Float, 8, HumanReadableIndex = 5.1f, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = 0, FieldFormat = FieldFormat.Currency ) ]
		[ ViewDependentColumn( "PayItemTotalPrice", ViewDependency.UnconvertedValue ) ]
		public double PayItemTotalPrice =>
			this.BudgetItem == null || this.BudgetItem.IsPending ? 0 : this.BudgetItem.TotalPrice;

		[ DatabaseColumn( "UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 3.0f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true ) ]
		public override Guid UnitOfMeasureUID
		{
			get
			{
				// Read from the budget item, or Guid.Empty when none is set; the setter only
				// forwards to the base.
				return this.BudgetItem == null ? Guid.Empty : this.BudgetItem.UnitOfMeasureUID;
			}

			set
			{
				base.UnitOfMeasureUID = value;
			}
		}

		[ DatabaseColumn( "AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory" ) ]
		public override Guid AlternateUnitOfMeasureUID
		{
			get
			{
				// Read from the budget item, or Guid.Empty when none is set.
				return this.BudgetItem == null ? Guid.Empty : this.BudgetItem.AlternateUnitOfMeasureUID;
			}

			set
			{
				base.AlternateUnitOfMeasureUID = value;
			}
		}

		[ DatabaseColumn( "CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn = true, HumanReadableIndex = 6.0f ) ]
		public override Guid CurrencyUID
		{
			get
			{
				// Read from the budget item, or Guid.Empty when none is set.
				return this.BudgetItem == null ? Guid.Empty : this.BudgetItem.CurrencyUID;
			}

			set
			{
				base.CurrencyUID = value;
			}
		}

		[ DatabaseColumn( "AccountUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 50f, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory", PickRegisterImageName = "FoundationSetupData.svg", IsPickSettingColumnValue = true ) ]
		public Guid AccountUID => this.BudgetItem == null ? Guid.Empty : this.BudgetItem.AccountUID;

		[ DatabaseColumn( "UserTag1UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 51.1f, FactoryName = "TalvoNix.JobServices.UserTagFactory", CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory" ) ]
		public Guid UserTag1UID => this.BudgetItem == null ? Guid.Empty : this.BudgetItem.UserTag1UID;

		[ DatabaseColumn( "UserTag2UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 51.2f, FactoryName = "TalvoNix.JobServices.UserTagFactory", CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory" ) ]
		public Guid UserTag2UID => this.BudgetItem == null ? Guid.Empty : this.BudgetItem.UserTag2UID;

		[ DatabaseColumn( "UserTag3UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 51.3f, FactoryName = "TalvoNix.JobServices.UserTagFactory", CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory" ) ]
		public Guid UserTag3UID => this.BudgetItem == null ? Guid.Empty : this.BudgetItem.UserTag3UID;

		/// <summary>
		/// The checks run in order. BudgetItemUID is locked once set or when the change is not a
		/// pay-item change. Every column is locked for approved, rejected or owning rows. After
		/// that come the rules for single columns, and anything left falls through to the base.
		/// </summary>
		public override bool IsColumnReadOnly( string columnName, InputSource inputSource )
		{
			if( columnName == "BudgetItemUID" )
			{
				Guid nullUID = Guid.Empty;

				// For example, a row that already points at an item is locked even on an open
				// contract change, so an item can only be chosen while the UID is still empty.
				if( !nullUID.Equals( BudgetItemUID ) || !IsAnyPayItemChange )
				{
					return true;
				}
			}

			if( IsApproved || IsRejected || IsPayItemOwner )
			{
				return true;
			}

			if( columnName == "QuantityChange" && !IsContractChange )
			{
				return true;
			}

			if( columnName == "UnitPriceChange" && !IsContractUnitPriceChange )
			{
				return true;
			}

			if( columnName == "TotalPriceChange" && !IsAnyPayItemChange )
			{
				return true;
			}

			if( columnName == "TakeOffQuantityChange" )
			{
				// Take-off changes also lock while the job's pay items are locked.
				if( mJob.PayItemLocked || !IsContractChange )
				{
					return true;
				}
			}

			return base.IsColumnReadOnly( columnName, inputSource );
		}

		/// <summary>
		/// Snaps a proposed quantity or total delta so that a near-zero net result becomes exactly
		/// zero. The net is the pay item value plus the deltas of the other details on the same
		/// change.
		/// </summary>
		public override bool PreProcessDataColumnEvent( string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult )
		{
			if( columnName == "QuantityChange" )
			{
				// The display value is adjusted and then wrapped again as a view-dependent value
				// of normal type.
				proposedValue = CreateViewDependentValue(
					columnName,
					ConvertProposedValue(
						columnName,
						( (IViewDependentValue)proposedValue ).DisplayValue,
						() => this.PayItemQuantity.DisplayValue,
						d => d.QuantityChange.DisplayValue ),
					ViewDependentValueType.Normal );
			}
			else if( columnName == "TotalPriceChange" )
			{
				proposedValue = ConvertProposedValue(
					columnName,
					(double)proposedValue,
					() => this.PayItemTotalPrice,
					d => d.TotalPriceChange );
			}

			return base.PreProcessDataColumnEvent( columnName, inputSource, ref proposedValue, ref validationResult );
		}

		private double ConvertProposedValue( string columnName, double proposedValue, Func<double> payItemValueGetter, Func<ContractChangeDetail, double> changeValueGetter )
		{
			var payItemValue = payItemValueGetter();
			// Adds up the chosen value over the change's other details, leaving this instance out
			// by reference so its old value is not counted.
			var totalChanges = this.Change.GetContractChangeDetails().Where( d => !ReferenceEquals( d, this ) ).Aggregate( 0D, ( qty, d ) => qty + changeValueGetter( d ) );
			return ConvertProposedValue( columnName, proposedValue, payItemValue, totalChanges );
		}

		private double ConvertProposedValue( string columnName, double proposedValue, double payItemValue, double totalChanges )
		{
			double value = payItemValue + totalChanges + proposedValue;
			var columnInfo = mFactory.GetColumnInfo( columnName );
			// Rounding uses the decimal precision configured for the column, so the snap matches
			// what the grid displays.
			var precision = DecimalPrecisionController.FormatInfo.GetPrecision( columnInfo.DecimalPrecision, columnInfo.FieldFormat, out _ );

			// With two decimal places, a pay quantity of 100, other changes of −60 and a proposal
			// of −39.996 sum to 0.004, which rounds to 0.00, so the proposal becomes exactly −40.
			if( IsZero( Rounder.RegularRounder.Round( value, precision ) ) )
			{
				proposedValue = -payItemValue - totalChanges;
			}

			return proposedValue;
		}

		[ DatabaseColumn( "IsApproved", SqlDbType.Bit, 1, IsDatabaseColumn = false ) ]
		public bool IsApproved => this.Change != null && this.Change.IsApproved;

		[ DatabaseColumn( "IsRejected", SqlDbType.Bit, 1, IsDatabaseColumn = false ) ]
		public bool IsRejected => this.Change != null && this.Change.IsRejected;

		[ DatabaseColumn( "IsContractChange", SqlDbType.Bit, 1, IsDatabaseColumn = false ) ]
		public bool IsContractChange => this.Change != null && this.Change.IsContractChange;

		[ DatabaseColumn( "IsContractUnitPriceChange", SqlDbType.Bit, 1, IsDatabaseColumn = false ) ]
		public bool IsContractUnitPriceChange => this.Change != null && this.Change.IsContractUnitPriceChange;

		/// <summary>
		/// True for either contract changes or contract unit-price changes; it has no column
		/// attribute.
		/// </summary>
		public bool IsAnyPayItemChange =>
			this.Change != null && ( this.Change.IsContractChange || this.Change.IsContractUnitPriceChange );

		/// <summary>
		/// Stored flag marking a detail that owns its budget item, which drives deletion, undelete
		/// and read-only handling.
		/// </summary>
		[ DatabaseColumn( "IsPayItemOwner", SqlDbType.Bit, 1 ) ]
		public bool IsPayItemOwner
		{
			get { return GetColumnBool( "IsPayItemOwner" ); }
			set { SetColumnValueDirect( "IsPayItemOwner", value ); }
		}

		#endregion Columns

		public Change Change
		{
			get
			{
				// Fetches through the change factory again whenever ChangeUID has moved away from
				// the cached change.
				if( mChange == null || !mChange.UID.Equals( ChangeUID ) )
				{
					mChange = ChangeFactory.GetFactory().GetChange( mJob, ChangeUID );
				}

				return mChange;
			}
		}

		public PayItemBudgetItem BudgetItem
		{
			get
			{
				// Fetches through the budget item factory again whenever BudgetItemUID has moved
				// away from the cached item.
				if( mBudgetItem == null || !mBudgetItem.UID.Equals( this.BudgetItemUID ) )
				{
					mBudgetItem = PayItemBudgetItemFactory.GetFactory().GetBudgetItem( mJob, BudgetItemUID );
				}

				return mBudgetItem;
			}

			// The cache is set first so that the BudgetItemUID setter and its derived updates
			// already see the new item. Assigning null clears the UID to Guid.Empty.
			set
			{
				mBudgetItem = value;
				this.BudgetItemUID = value != null ? value.UID : Guid.Empty;
			}
		}

		public override UndeleteInfo GetUndeleteInfo()
		{
			// Non-owning rows use the base undelete. Owning rows also bring back their budget
			// item's pay item candidate.
			if( !IsPayItemOwner )
			{
				return base.GetUndeleteInfo();
			}

			return new UndeleteInfo( this, this.BudgetItem.PayItemCandidate );
		}
	}
}
