/*
 * Represents one expense row on a timesheet. Its column values are stored through the base column
 * accessors, and it owns a list of expense detail children that TimesheetExpenseDetailFactory
 * fetches on each request. The ExpenseType string and the three type flags are kept in step with
 * each other. Changes to type, resource or unit are pushed down to the details, and Recalculate
 * rolls the details' costs and quantities back up into TotalCost and TotalQuantity. The owning
 * Timesheet, Resource and Contact are loaded lazily into cache fields, which are reset when their
 * UID changes. Most multi-step changes run between paired BeginBatchOperation/EndBatchOperation
 * calls on the expense and detail factories, with the inner pair ended first.
 */
using System;
using System.Collections;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.TimesheetServices.GUI;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// An expense row owned by a Timesheet through TimesheetUID, with TimesheetExpenseDetail
	/// children that hold the per-cost-item amounts.
	/// </summary>
	public class TimesheetExpense : TSObject
	{
		// Do not access the mContact & mResource directly (use the Resource and Contact properties)
		// as these variables may not be properly initialized.
		private Contact mContact;
		private Resource mResource;

		// Do not access the mTimesheet directly (used the Timesheet property)
		// as this variable may not be properly initialized.
		private Timesheet mTimesheet;

		#region Constructors

		protected internal TimesheetExpense() { }
		
		protected internal TimesheetExpense(Job job, TimesheetExpenseFactory factory) 
			: base(job, factory) { }

		/// <summary>
		/// Creates an expense for a given timesheet. Setting TimesheetUID also copies the
		/// timesheet's currency if none is set yet. The expense is then forced into the timesheet's
		/// Expenses list at its current RowNumber, and its type flags are derived from expenseType.
		/// </summary>
		protected internal TimesheetExpense(Job job, Timesheet timesheet, string expenseType, TimesheetExpenseFactory factory)
			: base(job, factory)
		{
			// A null timesheet leaves TimesheetUID empty, so Timesheet resolves to null and
			// SetRowNumber only writes the column.
			TimesheetUID = timesheet == null ? Guid.Empty : timesheet.UID;

			// force is true, so the row is repositioned and the whole list renumbered even when
			// the clamped number equals the current one.
			SetRowNumber(RowNumber, true);
			ExpenseType = expenseType;
		}

		/// <summary>
		/// Builds an expense from loaded column values. A stored row without a currency takes the
		/// currency of its timesheet, if that timesheet can be resolved.
		/// </summary>
		protected internal TimesheetExpense(Job job, object[] columnValues, TimesheetExpenseFactory factory) 
			: base(job, columnValues, factory) 
		{
			// Ensure the expense CurrencyUID is set.
			Guid empty = Guid.Empty;
			if (empty.Equals(CurrencyUID) && Timesheet != null)
			{
				SetColumnValueDirect("CurrencyUID", Timesheet.CurrencyUID);
			}
		}

		#endregion

		#region Public members

		public override Type GetRecordDialogType()
		{
			return typeof(TimesheetExpenseRecordDialog);
		}
		
		#region DatabaseColumn Attributed properties

		/// <summary>
		/// Computed from the owning timesheet and not stored (IsDatabaseColumn = false). Reads 0.0
		/// when no timesheet resolves.
		/// </summary>
		[DatabaseColumn("TimesheetNumber", SqlDbType.Float, 8, IsDatabaseColumn = false, Fixed = FixedColumn.Left, HumanReadableIndex = 12, IsReadOnly = true)]
		public double TimesheetNumber
		{
			get 
			{
				Timesheet timesheet = Timesheet;
				if (timesheet == null)
				{
					return 0.0;
				}
				else
				{
					return timesheet.TimesheetNumber;
				}
			}
		}

		[DatabaseColumn("TimesheetUID", SqlDbType.UniqueIdentifier, 16, IsNullAllowed = false, FactoryName = "TalvoNix.TimesheetServices.TimesheetFactory", IsOwner = true, IsReadOnly = true)]
		public System.Guid TimesheetUID
		{
			get
			{
				return GetColumnGuid("TimesheetUID");
			}
			set
			{
				// Drops the cached timesheet so the Timesheet getter reloads it for the new UID
				// before the currency check below.
				mTimesheet = null;
				SetColumnValueDirect("TimesheetUID", ConvertGuid(value));

				Guid empty = Guid.Empty;
				// A currency is copied from the timesheet only when the expense has none; an
				// existing currency is kept.
				if (empty.Equals(CurrencyUID) && Timesheet != null)
				{
					SetColumnValueDirect("CurrencyUID", Timesheet.CurrencyUID);
				}
			}
		}

		[DatabaseColumn("ExpenseType", SqlDbType.NVarChar, 30, HumanReadableIndex = 10, IsReadOnly = true, IsLocalized = true)]
		public string ExpenseType
		{
			get { return GetColumnString("ExpenseType"); }
			set 
			{
				// Writes the type string and then sets exactly one of the three flags to match it.
				// A string other than "Ad-hoc", "Resource" or "Subcontract" is stored but leaves
				// the flags as they were.
				mFactory.BeginBatchOperation(mJob);
				SetColumnValueDirect("ExpenseType", value);

				switch (ExpenseType)
				{
					case "Ad-hoc":
						SetColumnValueDirect("IsAdHocExpense", true);
						SetColumnValueDirect("IsResourceExpense", false);
						SetColumnValueDirect("IsCostItemOrAccountExpense", false);
						break;

					case "Resource":
						SetColumnValueDirect("IsAdHocExpense", false);
						SetColumnValueDirect("IsResourceExpense", true);
						SetColumnValueDirect("IsCostItemOrAccountExpense", false);
						break;

					// "Subcontract" is the type that sets IsCostItemOrAccountExpense.
					case "Subcontract":
						SetColumnValueDirect("IsAdHocExpense", false);
						SetColumnValueDirect("IsResourceExpense", false);
						SetColumnValueDirect("IsCostItemOrAccountExpense", true);
						break;
				}

				mFactory.EndBatchOperation(mJob);
			}
		}

		[DatabaseColumn("IsAdHocExpense", SqlDbType.Bit, 1)]
		public bool IsAdHocExpense
		{
			get { return GetColumnBool("IsAdHocExpense"); }
			// All three flag setters go through UpdateExpenseType, so the ExpenseType string
			// follows the flags and units are re-pushed to the details.
			set { UpdateExpenseType("IsAdHocExpense", value); }
		}

		[DatabaseColumn("IsResourceExpense", SqlDbType.Bit, 1)]
		public bool IsResourceExpense
		{
			get { return GetColumnBool("IsResourceExpense"); }
			set { UpdateExpenseType("IsResourceExpense", value); }
		}

		[DatabaseColumn("IsCostItemOrAccountExpense", SqlDbType.Bit, 1)]
		public bool IsCostItemOrAccountExpense
		{
			get { return GetColumnBool("IsCostItemOrAccountExpense"); }
			set { UpdateExpenseType("IsCostItemOrAccountExpense", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 15, IsDefaultSearchColumn = true)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set 
			{ 
				SetColumnValueDirect("Description", value);
			}
		}

		/// <summary>
		/// Enabled only while IsResourceExpense is true. The setter clears the cached Resource,
		/// stores the UID, and then calls SetUnitOfMeasure(false). For a resource expense that
		/// copies the resource's unit onto the expense, and in every case it refreshes each
		/// detail's unit. Both factories are batched around the change.
		/// </summary>
		[DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 20, FactoryName = "TalvoNix.ResourceServices.ResourceFactory", EnablingProperty = "IsResourceExpense", PickRegisterImageName = "Resources.svg", IsPickSettingColumnValue = true)]
		public Guid ResourceUID
		{
			get { return GetColumnGuid("ResourceUID"); }
			set 
			{
				try
				{
					mFactory.BeginBatchOperation(mJob);
					TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(mJob);

					mResource = null;
					SetColumnValueDirect("ResourceUID", ConvertGuid(value));
					SetUnitOfMeasure(false);
				}
				finally
				{
					TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(mJob);
					mFactory.EndBatchOperation(mJob);
				}
			}
		}

		[DatabaseColumn("TotalQuantity", SqlDbType.Float, 8, HumanReadableIndex = 25, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		[ViewDependentColumn("TotalQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity TotalQuantity
		{
			get { return GetColumnQuantity("TotalQuantity"); }
			set
			{ 
				SetColumnValueDirect("TotalQuantity", value);
			}
		}

		[DatabaseColumn("IsTotalQuantityValid", SqlDbType.Bit, 1)]
		public bool IsTotalQuantityValid
		{
			get { return GetColumnBool("IsTotalQuantityValid"); }
			set
			{
				SetColumnValueDirect("IsTotalQuantityValid", value);
			}
		}

		/// <summary>
		/// Editable only when IsUnitOfMeasureUIDEnabled is true, which requires an ad-hoc expense.
		/// Changing the unit calls SetUnitOfMeasure(true), so only the details are refreshed and
		/// the expense's own unit is not overridden from the resource.
		/// </summary>
		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 30, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsNullAllowed = false, EnablingProperty = "IsUnitOfMeasureUIDEnabled", IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get { return GetColumnGuid("UnitOfMeasureUID"); }
			set 
			{
				try
				{
					mFactory.BeginBatchOperation(mJob);
					TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(mJob);

					SetColumnValueDirect("UnitOfMeasureUID", ConvertGuid(value));
					SetUnitOfMeasure(true);
				}
				finally
				{
					TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(mJob);
					mFactory.EndBatchOperation(mJob);
				}
			}
		}

		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID
		{
			get 
			{
				return GetColumnGuid("AlternateUnitOfMeasureUID"); 
			}
			set 
			{ 
				SetColumnValueDirect("AlternateUnitOfMeasureUID", ConvertGuid(value));
			}
		}

		[DatabaseColumn("ContactUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 40, FactoryName = "TalvoNix.ResourceServices.ContactFactory", PickRegisterImageName = "AddressBook.svg", IsPickSettingColumnValue = true)]
		public System.Guid ContactUID
		{
			get
			{
				return GetColumnGuid("ContactUID");
			}
			set
			{
				// Written with SetSafeDbGuidDirect rather than ConvertGuid, unlike the other GUID
				// columns.
				SetSafeDbGuidDirect("ContactUID", value);
			}
		}

		[DatabaseColumn("TotalCost", SqlDbType.Float, 8, HumanReadableIndex = 50, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("TotalCost", ViewDependency.Currency)]
		public double TotalCost
		{
			get { return GetColumnDouble("TotalCost"); }
			set
			{
				// Skips writes that differ from the stored value by less than 1e-08. For example,
				// 10.000000001 over a stored 10 is not written, so a recalculation that reproduces
				// the same sum leaves the column untouched.
				if (Math.Abs(TotalCost - value) >= 1e-08)
				{
					SetColumnValueDirect("TotalCost", value);
				}
			}
		}

		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 61, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
		public System.Guid UserTag1UID
		{
			get
			{
				return GetColumnGuid("UserTag1UID");
			}
			set
			{
				SetColumnValueDirect("UserTag1UID", ConvertGuid(value));
			}
		}

		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 62, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
		public System.Guid UserTag2UID
		{
			get
			{
				return GetColumnGuid("UserTag2UID");
			}
			set
			{
				SetColumnValueDirect("UserTag2UID", ConvertGuid(value));
			}
		}

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 63, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
		public System.Guid UserTag3UID
		{
			get
			{
				return GetColumnGuid("UserTag3UID");
			}
			set
			{
				SetColumnValueDirect("UserTag3UID", ConvertGuid(value));
			}
		}

		[DatabaseColumn("Note", SqlDbType.NVarChar, 500, HumanReadableIndex = 70)]
		public string Note
		{ 
			get { return GetColumnString("Note"); }
			set 
			{ 
				SetColumnValueDirect("Note", value);
			}
		}
		
		#endregion

		#region DatabaseColumn Attributed properties (Timesheet)
		/// <summary>
		/// These three columns are read through from the owning timesheet and are not stored on the
		/// expense. Without a timesheet they return an empty string or
		/// DataAccessManager.EmptyDateTime.
		/// </summary>
		[DatabaseColumn("ReferenceJobCode", SqlDbType.NVarChar, 200, IsDatabaseColumn = false, IsReadOnly = true)]
		public string ReferenceJobCode
		{
			get 
			{
				Timesheet timesheet = Timesheet;
				if (timesheet == null)
				{
					return string.Empty;
				}
				else
				{
					return timesheet.ReferenceJobCode;
				}
			}
		}

		[DatabaseColumn("PeriodStart", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsDateOnly = true, IsReadOnly = true)]
		public DateTime PeriodStart
		{
			get
			{
				Timesheet timesheet = Timesheet;
				if (timesheet == null)
				{
					return DataAccessManager.EmptyDateTime;
				}
				else
				{
					return timesheet.PeriodStart;
				}
			}
		}

		[DatabaseColumn("PeriodEnd", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsDateOnly = true, IsReadOnly = true)]
		public DateTime PeriodEnd
		{
			get
			{
				Timesheet timesheet = Timesheet;
				if (timesheet == null)
				{
					return DataAccessManager.EmptyDateTime;
				}
				else
				{
					return timesheet.PeriodEnd;
				}
			}
		}

		#endregion

		/// <summary>
		/// Loads the timesheet on first use when TimesheetUID is not empty and caches it. A cached
		/// timesheet that has since been deleted is dropped and null is returned, so callers must
		/// handle null. The next call asks the factory again.
		/// </summary>
		public Timesheet Timesheet
		{
			get
			{
				Guid empty = Guid.Empty;
				if (!empty.Equals(TimesheetUID) && mTimesheet == null)
				{
					mTimesheet = TimesheetFactory.GetFactory().GetTimesheet(mJob, TimesheetUID);
				}

				if (mTimesheet != null && mTimesheet.IsDeleted)
				{
					mTimesheet = null;
				}

				return mTimesheet;
			}
		}

		/// <summary>
		/// Clamps rowNumber to the range 1..Expenses.Count, then moves this expense to that
		/// position and renumbers every row. For example, with 4 expenses and rowNumber 7, the
		/// number becomes 4; the expense is removed and reinserted at index 3, and UpdateRowNumbers
		/// renumbers the list. Without a timesheet the number is written unclamped.
		/// </summary>
		private void SetRowNumber(int rowNumber, bool force)
		{
			Timesheet timesheet = Timesheet;
			if (timesheet == null)
			{
				SetColumnValueDirect("RowNumber", rowNumber);
			}
			else
			{
				ArrayList expenses = timesheet.Expenses;

				if (rowNumber > expenses.Count)
				{
					rowNumber = expenses.Count;
				}
				else if (rowNumber < 1)
				{
					rowNumber = 1;
				}

				// When force is false and the clamped number already equals RowNumber, only the
				// column is rewritten and the list is not reordered.
				if (force || rowNumber != RowNumber)
				{
					expenses.Remove(this);
					expenses.Insert(rowNumber - 1, this);
					timesheet.UpdateRowNumbers(expenses);
				}
				else
				{
					SetColumnValueDirect("RowNumber", rowNumber, true);
				}
			}
		}

		[DatabaseColumn("RowNumber", SqlDbType.Int, 4, HumanReadableIndex = 0, Fixed = FixedColumn.Left)]
		public int RowNumber
		{
			get { return GetColumnInt("RowNumber"); }
			// Unforced, so assigning the current position does not renumber the timesheet.
			set { SetRowNumber(value, false); }
		}

		public Contact Contact
		{
			get
			{
				// Reloads when nothing is cached, when the cached contact was deleted, or when
				// ContactUID no longer matches it. An empty ContactUID yields null.
				if (mContact == null || mContact.IsDeleted || !mContact.UID.Equals(ContactUID))
				{
					if (!ContactUID.Equals(Guid.Empty))
					{
						mContact = ContactFactory.GetFactory().GetContact(mJob, ContactUID);
					}
					else
					{
						mContact = null;
					}

				}
				return mContact;
			}
		}

		public Resource Resource
		{
			get
			{
				// Reloads under the same conditions as Contact, using ResourceUID.
				if (mResource == null || mResource.IsDeleted || !mResource.UID.Equals(ResourceUID))
				{
					if (!ResourceUID.Equals(Guid.Empty))
					{
						mResource = ResourceFactory.GetFactory().GetResource(mJob, ResourceUID);
					}
				}
				return mResource;
			}
		}

		[DatabaseColumn("ResourceDescription", SqlDbType.NVarChar, 1000, IsDatabaseColumn = false)]
		public string ResourceDescription
		{
			get
			{
				// Empty for non-resource expenses, even when a ResourceUID is still stored.
				if (!IsResourceExpense || Resource == null)
				{
					return string.Empty;
				}
				else
				{
					return Resource.Description;
				}
			}
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", HumanReadableIndex = 100, EnablingProperty = "IsCurrencyUIDEnabled", IsNullAllowed = false, IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get
			{
				return GetColumnGuid("CurrencyUID");
			}
			set
			{
				SetColumnValueDirect("CurrencyUID", value);
			}
		}

		/// <summary>
		/// Returns objects that have currency dependent columns that ConvertCurrencyDependentColumnValues() 
		/// will attempt to recalculate when a Currency swap has taken place on this object's provider.
		/// </summary>
		/// <returns>Currency dependent linked objects</returns>
		protected override ArrayList GetCurrencyLinkedObjects()
		{
			// Currency conversion on this expense extends to all of its details.
			ArrayList list = new ArrayList();
			list.AddRange(ExpenseDetails);

			return list;
		}

		protected override void ConvertCurrencyDependentColumnValues(BusinessObject currencyProvider, double factor)
		{
			// After the base conversion, the expense is registered as dirty with its factory.
			base.ConvertCurrencyDependentColumnValues(currencyProvider, factor);
			((TimesheetExpenseFactory)mFactory).SetExpenseDirty(this);
		}

		public override bool IsUnitOfMeasureUIDEnabled
		{
			get
			{
				// The unit is editable only when the base allows it and the expense is ad-hoc;
				// resource units come from the resource.
				return base.IsUnitOfMeasureUIDEnabled && IsAdHocExpense;
			}
		}

		public ArrayList ExpenseDetails
		{
			get
			{
				// Not cached: each access asks the detail factory, so loops that use this property
				// repeat the lookup.
				return TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetails(mJob, this);
			}
		}

		/// <summary>
		/// Do not call SetColumnValueDirect on any of the following columns directly
		/// (IsAdHocExpense, ResourceUID and UnitOfMeasureUID) from outside the timesheet expense class.
		/// </summary>
		#endregion

		#region TSObject

		protected override void SetDefaultValues()
		{
			// ExpenseType runs first so the ad-hoc flags are set. The "each" unit and the matching
			// alternate unit are written directly, bypassing the UnitOfMeasureUID setter and its
			// push to the details. The quantity starts at 0.
			ExpenseType = "Ad-hoc";
			IsTotalQuantityValid = true;
			SetColumnValueDirect("UnitOfMeasureUID", UnitOfMeasureFactory.GetFactory().GetEachUM(mJob).UID);
			SetColumnValueDirect("AlternateUnitOfMeasureUID", UnitOfMeasureUID);
			TotalQuantity = (Quantity)CreateViewDependentValue("TotalQuantity", 0, ViewDependentValueType.Stored);
			base.SetDefaultValues();
			// Runs after the base defaults, so the row number is computed with the expense's other
			// defaults already in place.
			AssignDefaultRowNumber();
		}

		private void AssignDefaultRowNumber()
		{
			// Without a timesheet, int.MaxValue is stored as is. With one, Expenses.Count is
			// requested and then clamped by SetRowNumber.
			RowNumber = Timesheet == null ? int.MaxValue : Timesheet.Expenses.Count;
		}

		protected override void Dispose()
		{
			// Releases the cached Contact, Resource and Timesheet references before base disposal.
			Clear();
			base.Dispose();
		}

		protected override void Clear()
		{
			mContact = null;
			mResource = null;
			mTimesheet = null;
		}

		protected override object[] DeleteEx(object caller)
		{
			// The timesheet is marked as having a dirty child before the details are deleted. The
			// details are enumerated over a cloned list, so a delete that changes the factory's
			// list does not disturb the loop.
			TimesheetFactory.GetFactory().AddDirtyChild(Timesheet, this);

			foreach (TimesheetExpenseDetail details in ((ArrayList)TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetails(mJob, this).Clone()))
			{
				details.Delete(this);
			}

			// Only a top-level delete (caller null) passes the timesheet on, so PostDelete can
			// renumber the remaining rows. A delete cascaded from a parent returns null.
			return (caller == null) ? new object[] { Timesheet } : null;
		}

		protected override void PostDelete(object caller, object[] args)
		{
			if (caller == null)
			{
				Timesheet timesheet = args[0] as Timesheet;
				
				if (timesheet != null && !timesheet.IsDeleted)
				{
					// Closes the gap left by the removed row, unless the timesheet itself is being
					// deleted.
					timesheet.UpdateRowNumbers(timesheet.Expenses);
				}
			}
		}

		#region Snapshot support

		/// <summary>
		/// Sub-classes can override this property to return true if they want to make use of
		/// the BeginSnapshot/EndSnapshot methods.
		/// </summary>
		public override bool UseSnapshots
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The expense's snapshot is stored first, then one for each detail under the same snapshot
		/// id.
		/// </summary>
		protected override void StoreSnapshotEx(Guid snapshotId)
		{
			base.StoreSnapshotEx(snapshotId);

			foreach (TimesheetExpenseDetail detail in TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetails(mJob, this))
			{
				detail.StoreSnapshot(snapshotId);
			}
		}

		protected override void RestoreSnapshotEx(Guid snapshotId)
		{
			// Details are restored and flagged for recalculation before the expense itself, all
			// inside one batch on both factories.
			TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(mJob);
			mFactory.BeginBatchOperation(mJob);
			foreach (TimesheetExpenseDetail detail in TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetails(mJob, this))
			{
				detail.RestoreSnapshot(snapshotId);
				detail.RequestRecalculation();
			}
			base.RestoreSnapshotEx(snapshotId);

			mFactory.EndBatchOperation(mJob);
			TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(mJob);
		}

		public override void RemoveSnapshot(Guid snapshotId)
		{
			base.RemoveSnapshot(snapshotId);

			foreach (TimesheetExpenseDetail detail in TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetails(mJob, this))
			{
				detail.RemoveSnapshot(snapshotId);
			}
		}

		#endregion

		/// <summary>
		/// This method should only be called on the Job that owns this TimesheetExpense.  
		/// Retrieves information about its children so that if this object is undeleted
		/// later, the underlying database records can also be marked as valid again
		/// </summary>
		/// <returns>Undelete information</returns>
		public override UndeleteInfo GetUndeleteInfo()
		{
			// Captures the current details so an undelete can restore them together with the
			// expense.
			BusinessObject[] children = (BusinessObject[])TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetails(mJob, this).ToArray(typeof(BusinessObject));
			return new UndeleteInfo(this, children);
		}

		/// <summary>
		/// All of the work to clone a Timesheet Expense takes place in this method.  
		/// The source object has its children cloned first, then its own column
		/// values are copied to the cloned object.
		/// Users may want to override this method to provide their own cloning
		/// facilities specific to their class.
		/// </summary>
		/// <param name="job">The clone's TS Setup</param>
		/// <param name="isMove">True if this is part of a move operation</param>
		/// <param name="cloned">Reference variable indicating if object was cloned</param>
		/// <param name="parentColumnName">The linking column to this expense's parent</param>
		/// <param name="newParent">The new parent object</param>
		/// <returns>The cloned TimesheetExpense</returns>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			// Both factories are batched across the whole clone, including the detail clones and
			// the optional delete of the source.
			mFactory.BeginBatchOperation(job);
			TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(job);
			if (newParent is Timesheet)
			{
				((Timesheet)newParent).LoadChildren();
			}

			// The base clone is always asked for a copy (isMove false). A move is finished further
			// down by deleting this source after the details have been cloned.
			TimesheetExpense embDet = (TimesheetExpense)base.CloneTo(job, false, out cloned, parentColumnName, newParent);

			if (cloned)
			{
				// Assigned through the setter so the clone picks up the resource's unit and
				// refreshes its details.
				embDet.ResourceUID = ResourceUID;

				Timesheet ts = embDet.Timesheet;

				// Check to see if 'this' is a part of a timesheet.  If the expense doesn't exist in a timesheet
				// then it's probably pending and being staged so we don't need to save changes.
				if (Timesheet != null && ts != null)
				{
					TimesheetFactory.GetFactory().AddDirtyChild(embDet.TimesheetUID, embDet);
					ArrayList detailClones = (ArrayList)TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetails(mJob, this).Clone();
					ArrayList sourceProgs = null;
					ArrayList cloneProgs = CostItemProgressFactory.GetFactory().GetCostItemProgresses(job, ts);
					Hashtable itemMap = null;
					foreach (TimesheetExpenseDetail currentEmpDet in detailClones)
					{
						// Each detail's cost item progress is first matched by source on the
						// target timesheet. If that fails, a map from all source progresses to the
						// target timesheet's progresses is built once and reused for the remaining
						// details.
						CostItemProgress cloneCostItemProgress = ts.GetCostItemProgressBySource(currentEmpDet.CostItemProgress);
						if (cloneCostItemProgress == null)
						{
							if (itemMap == null)
							{
								sourceProgs = new ArrayList();
								foreach (TimesheetExpenseDetail ed in detailClones)
								{
									sourceProgs.Add(ed.CostItemProgress);
								}

								itemMap = CostItemProgressFactory.GetFactory().GetProgressItemMap(sourceProgs, cloneProgs);
							}

							cloneCostItemProgress = (CostItemProgress)itemMap[currentEmpDet.CostItemProgress];
						}

						// A detail whose cost item progress has no counterpart on the target
						// timesheet is not cloned.
						if (cloneCostItemProgress != null)
						{
							// Note here that when we are cloning Detail from a source object all we need
							// to do is call Clone - we allow the system to traverse the object and clone
							// it along the way
							TimesheetExpenseDetail cloned1;
							bool detailCloned;
							BusinessObject converted = currentEmpDet.CloneTo(job, isMove, out detailCloned, "TimesheetExpenseUID", embDet);
							cloned1 = (TimesheetExpenseDetail)converted;
							cloned1.TimesheetUID = ts.UID;
							cloned1.CostItemProgressUID = cloneCostItemProgress.UID;

							cloned1.RequestRecalculation();

							TimesheetFactory.GetFactory().AddDirtyChild(cloned1.TimesheetUID, cloned1);
						}
					}
				}

				if (isMove)
				{
					try
					{
						// If the source cannot be deleted, the BusinessObjectDeleteException is
						// swallowed, the source stays in place and the clone is still returned.
						Delete();
					}
					catch (BusinessObjectDeleteException)
					{
					}
				}

				((TimesheetExpenseFactory)mFactory).SetExpenseDirty(embDet);

				// Gives the clone a row number from the Expenses list of its own timesheet.
				embDet.AssignDefaultRowNumber();
			}

			TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(job);
			mFactory.EndBatchOperation(job);

			return embDet;
		}

		public override bool IsDefaultDragMove
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Every column becomes read-only once the owning timesheet is no longer pending, on top of
		/// the base rules. Expenses without a timesheet keep the base result.
		/// </summary>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			bool isReadOnly = base.IsColumnReadOnly(columnName, inputSource);
			
			if (isReadOnly == false)
			{
				Timesheet timesheet = Timesheet;
				if ((timesheet != null) && (timesheet.IsPending == false))
				{
					isReadOnly = true;
				}
			}
			return isReadOnly;
		}
		#endregion

		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// Hides values that do not apply to the current type: the resource for non-resource
			// expenses, the unit for cost item expenses, and the total quantity when the details'
			// units disagree.
			switch (columnName)
			{
				case "ResourceUID":
					if (!IsResourceExpense)
					{
						return null;
					}
					break;

				case "UnitOfMeasureUID":
					if (IsCostItemOrAccountExpense)
					{
						return null;
					}
					break;

				case "TotalQuantity":
					if (!IsTotalQuantityValid)
					{
						return null;
					}
					break;
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}

		public override bool IsValidated
		{
			get
			{
				return mIsValidated;
			}
		}

		/// <summary>
		/// A resource expense whose resource cannot be resolved fails validation. An expense that
		/// validates without errors and is dirty is registered with its timesheet as a dirty child.
		/// </summary>
		public override void Validate(ValidationResult result)
		{
			base.Validate(result);

			if (IsResourceExpense && Resource == null)
			{
				result.AddError("ResourceUID", GetHumanReadableName("ResourceUID"), UIContent.TimesheetExpenseValidateMissingResource);
			}

			if ((result.ContainsErrors == false) && (IsDirty == true))
			{
				TimesheetFactory.GetFactory().AddDirtyChild(TimesheetUID, this);
			}
		}


		/// <summary>
		/// Writes the flag first, then derives the type string from the flags in priority order:
		/// ad-hoc, then resource, then cost item. Setting one flag does not clear the others; for
		/// example, setting IsResourceExpense true while IsAdHocExpense is still true keeps
		/// "Ad-hoc". If all three flags are false, the string is left unchanged.
		/// </summary>
		private void UpdateExpenseType(string columnName, bool value)
		{			
			try
			{
				TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(mJob);
				mFactory.BeginBatchOperation(mJob);

				SetColumnValueDirect(columnName, value);

				if (IsAdHocExpense == true)
				{
					SetColumnValueDirect("ExpenseType", "Ad-hoc");
					SetUnitOfMeasure(true);
				}
				else if (IsResourceExpense == true)
				{
					SetColumnValueDirect("ExpenseType", "Resource");
					// Resource expenses take their unit from the resource as well as refreshing
					// the details.
					SetUnitOfMeasure(false);
				}
				else if (IsCostItemOrAccountExpense)
				{
					SetColumnValueDirect("ExpenseType", "Subcontract");
					SetUnitOfMeasure(true);
				}

				((TimesheetExpenseFactory)mFactory).SetExpenseDirty(this);
			}
			finally
			{
				mFactory.EndBatchOperation(mJob);
				TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(mJob);
			}
		}

		/// <summary>
		/// When detailsOnly is false and this is a resource expense with a resolved resource, the
		/// resource's unit is applied to the expense. Every detail then recomputes its own unit.
		/// </summary>
		private void SetUnitOfMeasure(bool detailsOnly)
		{
			if (detailsOnly == false && IsResourceExpense == true && Resource != null)
			{
				SetUnitOfMeasureColumnValue(Resource.UnitOfMeasureUID);
			}

			foreach (TimesheetExpenseDetail detail in ExpenseDetails)
			{
				detail.SetUnitOfMeasure();
			}
		}

		/// <summary>
		/// Sums cost and quantity over the details that have a non-empty cost item progress;
		/// details without one are skipped. For a cost item expense, the first counted detail fixes
		/// the common unit, and a later detail with a non-zero quantity in another unit marks the
		/// total quantity as invalid. For example, quantities 2 m, 0 kg and 3 m give a total of 5
		/// in m, whereas 2 m and 1 kg give an invalid total stored as 0. Other expense types sum
		/// quantities without comparing units.
		/// </summary>
		internal void Recalculate()
		{
			try 
			{
				mFactory.BeginBatchOperation(mJob);
				TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(mJob);

				double perUnitAmountSum = 0.0;
				double totalQuantitySum = 0.0;
				bool validTotalQuantity = true;
				UnitOfMeasure commonUM = null;
				if (IsCostItemOrAccountExpense == false)
				{
					commonUM = UnitOfMeasure;
				}

				foreach (TimesheetExpenseDetail detail in TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetails(mJob, this))
				{
					if (detail.CostItemProgress != null && !detail.CostItemProgress.IsEmpty)
					{
						// Each detail's cost is refreshed before it is added, so the total
						// reflects current rates.
						detail.UpdateCosts();
						perUnitAmountSum += detail.TotalCost;

						if (validTotalQuantity && IsCostItemOrAccountExpense)
						{
							if (commonUM == null)
							{
								commonUM = detail.UnitOfMeasure;
							}
							else if (IsZero(detail.Quantity) == false && commonUM.Equals(detail.UnitOfMeasure) == false)
							{
								validTotalQuantity = false;
							}
						}

						if (validTotalQuantity == true)
						{
							// Sums stored values, which are assumed to share the common unit
							// checked above.
							totalQuantitySum += detail.Quantity.StoredValue;
						}
					}
				}

				TotalCost = perUnitAmountSum;
				IsTotalQuantityValid = validTotalQuantity;
				if (validTotalQuantity)
				{
					// A cost item expense adopts the unit that all of its quantified details
					// share.
					if (IsCostItemOrAccountExpense && commonUM != null && !commonUM.Equals(UnitOfMeasure))
					{
						SetUnitOfMeasureColumnValue(commonUM.UID);
					}
				}
				else
				{
					totalQuantitySum = 0.0;
				}
				SetColumnValueDirect("TotalQuantity", (Quantity)CreateViewDependentValue("TotalQuantity", totalQuantitySum, ViewDependentValueType.Stored), true);
			} 
			finally 
			{
				TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(mJob);
				mFactory.EndBatchOperation(mJob);
			}
		}

		public override bool IsOkToAskWhenChangingUnitOfMeasure
		{
			get
			{
				// The prompt is only worthwhile when there is a non-zero cost to convert. The
				// currency check below uses the same test.
				return !BusinessObject.IsZero(TotalCost);
			}
		}

		public override bool IsOkToAskWhenChangingCurrency
		{
			get
			{
				return !BusinessObject.IsZero(TotalCost);
			}
		}

		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			// Security fields are recorded on the owning timesheet; without a timesheet nothing is
			// updated.
			if (Timesheet != null)
			{
				Timesheet.UpdateSecurityFields(userName, time);
			}
		}

	}
}
