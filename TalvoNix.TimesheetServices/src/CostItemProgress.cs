/*
 * Keeps one timesheet row that tracks progress against a published cost item, identified by job
 * code, job UID, item UID and phase code, with its planned figures and period figures stored as
 * database columns. When a row is loaded with no currency, the constructor looks one up from the
 * matching published cost item. Refresh, ResetJobCode and ResetPhaseCode rewrite the row when the
 * user picks a different item, job or phase, inside batch operations on this factory and, for the
 * reset methods, the timesheet factory. Setters for quantity and cost ignore changes smaller than
 * 1e-8, report the derived unit costs as changed and mark the owning timesheet dirty. Deleting a
 * row also deletes its employee times and expense details, and cloning can clear comments and
 * quantities according to copy options.
 */
using System;
using System.Collections;
using System.Data;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// A row belongs to one timesheet through TimesheetUID, and a row with no job code or phase
	/// code counts as empty and cannot be saved.
	/// </summary>
	public class CostItemProgress : TSObject
	{
		protected internal CostItemProgress ()
		{
		}

		protected internal CostItemProgress (Job job, CostItemProgressFactory factory)
			: base (job, factory)
		{
		}

		/// <summary>
		/// Builds a row from stored column values and fills in a missing currency afterwards.
		/// </summary>
		protected internal CostItemProgress (Job job, object[] columnValues, CostItemProgressFactory factory) : 
			base (job, columnValues, factory)
		{
			// While the job is upgrading, the currency lookup below is skipped, so the loaded row
			// keeps the CurrencyUID it was stored with.
			if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code))
				return;

			Guid empty = Guid.Empty;
			// Only populated rows with no currency get one. If the published item or its timesheet
			// currency is not found, CurrencyUID stays empty and Currency falls back to the job's
			// default currency.
			if (empty.Equals(CurrencyUID) && !IsEmpty)
			{
				PublishedCostItem item = PublishedCostItemFactory.GetFactory().
					GetPublishedCostItem (job, JobUID, ItemUID);

				if (item != null)
				{
					TimesheetItemCurrency itemCurrency = TimesheetItemCurrencyFactory.GetFactory().GetTimesheetItemCurrency(job, item);

					if (itemCurrency != null)
						CurrencyUID = itemCurrency.UID;
				}
			}			
		}

		protected internal CostItemProgress (Job job, Timesheet timesheet,
			CostItemProgressFactory factory) : this (job, timesheet, null, factory)
		{
			this.Timesheet = timesheet;
		}

		/// <summary>
		/// Creates a new row for a timesheet. When a published cost item is given, Refresh copies
		/// its data in straight away; with null the row starts empty.
		/// </summary>
		protected internal CostItemProgress (Job job, Timesheet timesheet,
			PublishedCostItem pci, CostItemProgressFactory factory) 
			: base (job, factory)
		{
			this.Timesheet = timesheet;

			if (pci != null)
				Refresh (pci);
		}

		public override Type GetRecordDialogType()
		{
			return null;
		}

		public override bool CanBeSaved
		{
			get
			{
				// A row without job or phase code is refused even when the base class would allow
				// saving.
				return base.CanBeSaved && !IsEmpty;
			}
		}

		/// <summary>
		/// Determines if the CPI has not yet been populated with valid data.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return string.IsNullOrEmpty(JobCode) || string.IsNullOrEmpty(PhaseCode);
			}
		}

		/// <summary>
		/// Determines if the CPI is populated, but has no corresponding
		/// cost item (deleted or changed jobcode,phasecode,caci)
		/// </summary>
		public bool IsOrphan
		{
			get 
			{
				// The published cost item lookup runs on every read, and only for populated rows,
				// so an empty row is never reported as an orphan.
				return !IsEmpty &&
					PublishedCostItemFactory.GetFactory().GetPublishedCostItem(mJob, JobUID, ItemUID) == null;
			}
		}

		/// <summary>
		/// The currency is looked up against the job the cost item is attached to, not mJob.
		/// PeriodQuantity is passed back unchanged, so a quantity the user entered survives a
		/// refresh, while AccountCode is overwritten from the item.
		/// </summary>
		internal void Refresh (PublishedCostItem pci)
		{
			// refresh from the currency
			TimesheetItemCurrency itemCurrency = TimesheetItemCurrencyFactory.GetFactory().
				GetTimesheetItemCurrency(pci.JobAttachedTo, pci);

			// then set the values
			SetValues (pci.PublishedJobCode, pci.PublishedJobUID, pci.ItemUID,
				pci.IsCostItem, pci.PhaseCode, pci.Description, pci.PlannedQuantity, pci.PlannedUM,
				PeriodQuantity, pci.PlannedLaborEquipmentTotalCost,
				pci.IsTimeExpensesItem, pci.AccountCode,
				(itemCurrency != null ? (itemCurrency).UID : Guid.Empty));

            // ensure expense details are up to date as well
            foreach (object expObj in TimesheetExpenseDetailFactory.GetFactory().GetBusinessObjects (mJob, "CostItemProgressUID", UID))
            {
                TimesheetExpenseDetail detail = (TimesheetExpenseDetail) expObj;
                detail.SetUnitOfMeasure (); // internal call to refresh the current DBo's UM from the CPI
            }
		}

		/// <summary>
		/// Writes every column through SetColumnValueDirect rather than the property setters, so
		/// their 1e-8 checks and extra update notifications are skipped. The timesheet is marked
		/// dirty once at the end.
		/// </summary>
		private void SetValues(
			string jobCode,
			Guid jobUID,
			Guid itemUID,
			bool isCostItem,
			string phaseCode,
			string description,
			double plannedQuantity,
			string plannedUM,
			double periodQuantity,
			double plannedTotalCost,
			bool isTimeExpensesItem,
			string accountCode,
			Guid currencyUID)
		{
			try
			{
				mFactory.BeginBatchOperation (mJob);

				SetColumnValueDirect ("JobCode", jobCode);
				SetColumnValueDirect ("JobUID", jobUID);
				SetColumnValueDirect ("ItemUID", itemUID);
				SetColumnValueDirect ("IsCostItem", isCostItem);
				SetColumnValueDirect ("PhaseCode", phaseCode);
				SetColumnValueDirect ("Description", description);
				SetColumnValueDirect ("PlannedQuantity", plannedQuantity);
				SetColumnValueDirect ("PlannedUM", plannedUM);
				SetColumnValueDirect ("PeriodQuantity", periodQuantity);
				SetColumnValueDirect ("PlannedTotalCost", plannedTotalCost);
				SetColumnValueDirect ("IsTimeExpensesItem", isTimeExpensesItem);
				SetColumnValueDirect ("AccountCode", accountCode);
				SetColumnValueDirect ("CurrencyUID", currencyUID);

				SetTimesheetDirty ();
			}
			finally
			{
				// Runs even when a write throws, so each BeginBatchOperation on this factory is
				// always matched.
				mFactory.EndBatchOperation (mJob);
			}
		}

		/// <summary>
		/// Update the data to correspond with a newly selected cost item.
		/// </summary>
		/// <param name="jobCode"></param>
		/// <param name="jobUID"></param>
		internal void ResetJobCode(string jobCode, Guid jobUID)
		{
			// Both factories are batched, the timesheet factory first, and the finally block
			// closes them in reverse order.
			try
			{
				TimesheetFactory.GetFactory().BeginBatchOperation(mJob);
				mFactory.BeginBatchOperation(mJob);

				// reset the currency if either job code or job UID has changed
				if (JobCode != jobCode || JobUID != jobUID)
					CurrencyUID = Guid.Empty;

				// For example, an unchanged job code with a different job UID still clears
				// CurrencyUID above.
				JobCode = jobCode;
				JobUID = jobUID;
				// Clearing ItemUID and PhaseCode makes IsEmpty true, so CanBeSaved is false until
				// a phase is chosen again.
				ItemUID = Guid.Empty;
				IsCostItem = true;
				PhaseCode = string.Empty;
				Description = string.Empty;
				PlannedQuantity = 0;
				PlannedUM = string.Empty;
				PlannedTotalCost = 0;
				PeriodQuantity = 0;
				IsTimeExpensesItem = false;
				// ... leave AccountCode alone
			}
			finally
			{
				mFactory.EndBatchOperation(mJob);
				TimesheetFactory.GetFactory().EndBatchOperation(mJob);
			}
		}

		/// <summary>
		/// Update the data to correspond with a newly selected cost item.
		/// </summary>
		/// <param name="phaseCode"></param>
		internal void ResetPhaseCode(string phaseCode)
		{
			// If no published item matches, only PhaseCode changes and the other item fields keep
			// their old values.
			try
			{
				TimesheetFactory.GetFactory().BeginBatchOperation(mJob);
				mFactory.BeginBatchOperation(mJob);

				// update this CPI first, in case we find the same PCI again below
				PhaseCode = phaseCode;

				// find/retrieve the new PCI for this phase
				foreach (PublishedCostItem item in 
					PublishedCostItemFactory.GetFactory().GetBusinessObjects(mJob, "PhaseCode", phaseCode)) {
					// Takes the first published item with this phase code whose job code matches
					// this row. A row with an empty job code is still empty after the PhaseCode
					// assignment, so it accepts the first item from any job.
					if (IsEmpty || Object.Equals(JobCode, item.PublishedJobCode)) {
						Refresh(item);
						// Returning from inside the try still runs the finally block, which closes
						// both batches.
						return;
					}
				}
			}
			finally
			{
				mFactory.EndBatchOperation(mJob);
				TimesheetFactory.GetFactory().EndBatchOperation(mJob);
			}
		}

		#region Getters/setters

		/// <summary>
		/// Read through TimesheetUID on every access and can return null. Setting null stores
		/// Guid.Empty.
		/// </summary>
		public Timesheet Timesheet
		{
			get
			{
				return TimesheetFactory.GetFactory().GetTimesheet (mJob, TimesheetUID);
			}

			set
			{
				if (value == null)
				{
					SetColumnValueDirect ("TimesheetUID", Guid.Empty);
					return;
				}
				SetColumnValueDirect ("TimesheetUID", value.UID);
			}
		}

		/// <summary>
		/// Owner column that links this row to a record of TimesheetFactory, and it does not allow
		/// nulls.
		/// </summary>
		[DatabaseColumn ("TimesheetUID", SqlDbType.UniqueIdentifier, 16, FactoryName="TalvoNix.TimesheetServices.TimesheetFactory",
			 IsNullAllowed=false, IsOwner=true)]
		public Guid TimesheetUID {
			get { return GetColumnGuid ("TimesheetUID"); }
			set { SetSafeDbGuidDirect ("TimesheetUID", value); }
		}

		[DatabaseColumn ("JobCode", SqlDbType.NVarChar, 200)]
		public string JobCode {
			get { return GetColumnString ("JobCode"); }
			set { SetColumnValueDirect ("JobCode", value); }
		}

		[DatabaseColumn ("JobUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid JobUID {
			get { return GetColumnGuid ("JobUID"); }
			set { SetColumnValueDirect ("JobUID", ConvertGuid(value)); }
		}

		[DatabaseColumn ("PhaseCode", SqlDbType.NVarChar, 50)] 
		public string PhaseCode {
			get { return GetColumnString ("PhaseCode"); }
			set { SetColumnValueDirect ("PhaseCode", value); }
		}

		[DatabaseColumn ("Description", SqlDbType.NVarChar, 5000)]
		public string Description {
			get { return GetColumnString ("Description"); }
			set { SetColumnValueDirect ("Description", value); }
		}

		[DatabaseColumn ("PlannedQuantity", SqlDbType.Float, 8)]
		public double PlannedQuantity {
			get { return GetColumnDouble ("PlannedQuantity"); }
			set
			{
				// Changes under 1e-8 are ignored, so assigning the current value raises no
				// notifications and does not dirty the timesheet.
				if (Math.Abs (PlannedQuantity - value) < 0.00000001)
					return;
				TimesheetFactory.GetFactory().BeginBatchOperation(mJob);
				mFactory.BeginBatchOperation (mJob);
				if (this.SetColumnValueDirect ("PlannedQuantity", value)) {
					// The unit cost and to-date cost are computed rather than stored, so they are
					// reported with the same value as old and new just to signal that they
					// changed.
					OnBusinessObjectUpdated ("PlannedUnitCost", PlannedUnitCost, PlannedUnitCost, true);
					OnBusinessObjectUpdated ("PlannedToDateTotalCost", PlannedToDateTotalCost, PlannedToDateTotalCost, true);
					SetTimesheetDirty ();
				}
				mFactory.EndBatchOperation (mJob);
				TimesheetFactory.GetFactory().EndBatchOperation(mJob);
			}
		}

		[DatabaseColumn ("PlannedUM", SqlDbType.NVarChar, 50)]
		public string PlannedUM {
			get { return GetColumnString ("PlannedUM"); }
			set { SetColumnValueDirect ("PlannedUM", value); }
		}

		[DatabaseColumn ("PlannedTotalCost", SqlDbType.Float, 8, FieldFormat=FieldFormat.Currency)]
		[ViewDependentColumn("PlannedTotalCost", ViewDependency.Currency)]
		public double PlannedTotalCost {
			get { return GetColumnDouble ("PlannedTotalCost"); }
			set
			{
				if (Math.Abs (PlannedTotalCost - value) < 0.00000001)
					return;
				TimesheetFactory.GetFactory().BeginBatchOperation(mJob);
				mFactory.BeginBatchOperation (mJob);
				if (this.SetColumnValueDirect ("PlannedTotalCost", value)) {
					OnBusinessObjectUpdated ("PlannedUnitCost", PlannedUnitCost, PlannedUnitCost, true);
					OnBusinessObjectUpdated ("PlannedToDateTotalCost", PlannedToDateTotalCost, PlannedToDateTotalCost, true);
					SetTimesheetDirty ();
				}
				mFactory.EndBatchOperation (mJob);
				TimesheetFactory.GetFactory().EndBatchOperation(mJob);
			}
		}

		[DatabaseColumn ("PlannedUnitCost", SqlDbType.Float, 8, IsDatabaseColumn=false, FieldFormat=FieldFormat.Currency)]
		[ViewDependentColumn("PlannedUnitCost", ViewDependency.Currency)]
		public double PlannedUnitCost {
			// Planned total cost divided by planned quantity, with the result passed through
			// GetGoodValue. For example, 1200 / 40 gives 30.
			get { return GetGoodValue (PlannedTotalCost / PlannedQuantity); }
		}

		[DatabaseColumn ("PlannedToDateTotalCost", SqlDbType.Float, 8, IsDatabaseColumn=false, 
			 FieldFormat=FieldFormat.Currency)]
		[ViewDependentColumn("PlannedToDateTotalCost", ViewDependency.Currency)]
		public double PlannedToDateTotalCost {
			// Continuing the example, a unit cost of 30 with a period quantity of 10 gives 300.
			get { return PlannedUnitCost * PeriodQuantity; }
		}

		[DatabaseColumn ("PeriodQuantity", SqlDbType.Float, 8)]
		public double PeriodQuantity {
			get { return GetColumnDouble ("PeriodQuantity"); }
			set
			{
				// Besides the epsilon check and the dirty flag, a real change stamps the owning
				// timesheet's security fields with the current request's user name and time.
				if (Math.Abs (PeriodQuantity - value) < 0.00000001)
					return;
				TimesheetFactory.GetFactory().BeginBatchOperation(mJob);
				mFactory.BeginBatchOperation (mJob);
				if (this.SetColumnValueDirect ("PeriodQuantity", value)) {
					// ActualUnitCost divides by PeriodQuantity, so it is reported here too.
					OnBusinessObjectUpdated ("ActualUnitCost", ActualUnitCost, ActualUnitCost, true);
					OnBusinessObjectUpdated ("PlannedToDateTotalCost", PlannedToDateTotalCost, PlannedToDateTotalCost, true);
					SetTimesheetDirty ();
					Timesheet timesheet = Timesheet;
					if (timesheet != null)
						timesheet.UpdateSecurityFields (BusinessObjectRequestProcessor.CurrentRequestData.UserName,
							BusinessObjectRequestProcessor.CurrentRequest.Time);
				}
				mFactory.EndBatchOperation (mJob);
				TimesheetFactory.GetFactory().EndBatchOperation(mJob);
			}
		}
		
		[DatabaseColumn ("ActualTotalCost", SqlDbType.Float, 8, FieldFormat=FieldFormat.Currency)]
		[ViewDependentColumn("ActualTotalCost", ViewDependency.Currency)]
		public double ActualTotalCost {
			get { return GetColumnDouble ("ActualTotalCost"); }
			set
			{
				// Only this factory is batched, and the timesheet is not marked dirty when this
				// value changes.
				if (Math.Abs (ActualTotalCost - value) < 0.00000001)
					return;
				mFactory.BeginBatchOperation (mJob);
				if (this.SetColumnValueDirect ("ActualTotalCost", value)) {
					OnBusinessObjectUpdated ("ActualUnitCost", ActualUnitCost, ActualUnitCost, true);
				}
				mFactory.EndBatchOperation (mJob);
			}
		}

        [DatabaseColumn("ActualUnitCost", SqlDbType.Float, 8, IsDatabaseColumn = false, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("ActualUnitCost", ViewDependency.Currency)]
        public double ActualUnitCost {
			// Actual total cost over period quantity, passed through GetGoodValue. For example,
			// 450 / 10 gives 45.
			get { return GetGoodValue (ActualTotalCost / PeriodQuantity); }
		}

		[DatabaseColumn ("TotalCost", SqlDbType.Float, 8, FieldFormat=FieldFormat.Currency)]
		[ViewDependentColumn("TotalCost", ViewDependency.Currency)]
		public double TotalCost {
			get { return GetColumnDouble ("TotalCost"); }
			set
			{
				// TotalCost, TotalManHours and TotalEquipHours only skip changes under 1e-8. They
				// raise no derived notifications and do not dirty the timesheet.
				if (Math.Abs (TotalCost - value) < 0.00000001)
					return;
				SetColumnValueDirect ("TotalCost", value);
			}
		}

		[DatabaseColumn ("TotalManHours", SqlDbType.Float, 8)]
		public double TotalManHours {
			get { return GetColumnDouble ("TotalManHours"); }
			set 
			{
				if (Math.Abs (TotalManHours - value) < 0.00000001)
					return;
				SetColumnValueDirect ("TotalManHours", value);
			}
		}

		[DatabaseColumn ("TotalEquipHours", SqlDbType.Float, 8)]
		public double TotalEquipHours {
			get { return GetColumnDouble ("TotalEquipHours"); }
			set 
			{ 
				if (Math.Abs (TotalEquipHours - value) < 0.00000001)
					return;
				SetColumnValueDirect ("TotalEquipHours", value); 
			}
		}

		[DatabaseColumn ("IsCostItem", SqlDbType.Bit, 1)]
		public bool IsCostItem {
			get { return GetColumnBool ("IsCostItem"); }
			set { SetColumnValueDirect ("IsCostItem", value); }
		}

		[DatabaseColumn ("ItemUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid ItemUID {
			get { return GetColumnGuid ("ItemUID"); }
			set { SetColumnValueDirect ("ItemUID", ConvertGuid (value)); }
		}

		[DatabaseColumn ("IsTimeExpensesItem", SqlDbType.Bit, 1)]
		public bool IsTimeExpensesItem {
			get { return GetColumnBool ("IsTimeExpensesItem"); }
			set { SetColumnValueDirect ("IsTimeExpensesItem", value); }
		}

		[DatabaseColumn ("AccountCode", SqlDbType.NVarChar, 50)]
		public string AccountCode {
			get { return GetColumnString ("AccountCode"); }
			set { SetColumnValueDirect ("AccountCode", value); }
		}

		[DatabaseColumn("Comment", SqlDbType.NVarChar, 2000)]
		public string Comment
		{
			get { return GetColumnString("Comment"); }
			set { SetColumnValueDirect("Comment", value); }
		}

		/// <summary>
		/// Nulls are not allowed. Guid.Empty means no item currency is set, and Currency then falls
		/// back to the job default.
		/// </summary>
		[DatabaseColumn ("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsNullAllowed = false, 
             FactoryName = "TalvoNix.TimesheetServices.TimesheetItemCurrencyFactory", IsCurrencyColumn=true)]
		public override Guid CurrencyUID
		{
			get { return GetColumnGuid ("CurrencyUID"); }
			set { SetColumnValueDirect ("CurrencyUID", value); }
		}

		// override Currency to return reference to object specified by CurrencyUID (if it isn't Guid.Empty)
		public override ICurrency Currency
		{
			get
			{
				Guid empty = Guid.Empty;
				// A set CurrencyUID resolves through TimesheetItemCurrencyFactory, which can
				// return null for an unknown UID. An empty one resolves to the job's default
				// currency.
				if (!empty.Equals(CurrencyUID))
					return TimesheetItemCurrencyFactory.GetFactory().GetTimesheetItemCurrency(mJob, CurrencyUID);
				return CurrencyFactory.GetFactory().GetDefaultCurrency(mJob);
			}
			set
			{
				base.Currency = value;
			}
		}

		/// <summary>
		/// Returns the UID of the displayed currency (may be different than Currency field).
		/// </summary>
		public override Guid DisplayedCurrencyUID
		{
			get 
			{
				ICurrency currency = DisplayedCurrency;
				if (currency == null)
					return Guid.Empty;
				return currency.UID;
			}
		}

		/// <summary>
		/// Returns reference to displayed currency object (may be different than Currency field).
		/// </summary>
		public override ICurrency DisplayedCurrency
		{
			// With a display currency name configured, the currency of that name for this JobCode
			// is used. It is dropped if its symbol differs from the display currency's symbol, and
			// then the system base currency is used instead. With no name configured, Currency is
			// returned.
			get 
			{
				ICurrency displayedCurrency = null;
				string displayedCurrencyName = BusinessObjectFactory.GetDisplayCurrencyName(mJob);
				if (!string.IsNullOrEmpty(displayedCurrencyName))
				{
					// try to use caci currency
					displayedCurrency = TimesheetItemCurrencyFactory.GetFactory().GetTimesheetItemCurrency(
						mJob, JobCode, displayedCurrencyName);

					// if the caci currency has a different symbol than the display currency, don't use it
					if (displayedCurrency != null)
					{
						Currency displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob);
						if (CurrencyUtils.GetCurrencySymbol(displayedCurrency) != CurrencyUtils.GetCurrencySymbol(displayCurrency))
							displayedCurrency = null;
					}

					if (displayedCurrency == null)
						displayedCurrency = CurrencyFactory.GetFactory().GetSystemBaseCurrency(mJob);
				}

				// if none found, use Currency
				if (displayedCurrency == null)
					displayedCurrency = Currency;

				return displayedCurrency;
			}
		}

		#endregion

		protected override object[] DeleteEx (object caller)
		{
			// Registers the row as a dirty child of its timesheet before any child is deleted.
			TimesheetFactory.GetFactory ().AddDirtyChild (Timesheet, this);
     		// Each loop walks a cloned copy of the factory's list while the employee times and
     		// expense details linked by CostItemProgressUID are deleted.
     		ArrayList times = (ArrayList) EmployeeTimeFactory.GetFactory().GetBusinessObjects (mJob, "CostItemProgressUID", this.UID).Clone();
			foreach (EmployeeTime et in times)
				et.Delete (this);

			ArrayList exps = (ArrayList) TimesheetExpenseDetailFactory.GetFactory().GetBusinessObjects(mJob, "CostItemProgressUID", this.UID).Clone();
			foreach (TimesheetExpenseDetail exp in exps)
				exp.Delete (this);

			SetTimesheetDirty();

			return null;
		}

		public override UndeleteInfo GetUndeleteInfo ()
		{
			// Collects the same employee times and expense details that DeleteEx removes, so they
			// can be restored together with this row.
			ArrayList ubs = new ArrayList ();
			ubs.AddRange (EmployeeTimeFactory.GetFactory ().GetBusinessObjects (mJob, "CostItemProgressUID", this.UID));
			ubs.AddRange (TimesheetExpenseDetailFactory.GetFactory ().GetBusinessObjects (mJob, "CostItemProgressUID", this.UID));
			return new UndeleteInfo (this, (BusinessObject []) ubs.ToArray (typeof (BusinessObject)));
		}

		public override bool UseSnapshots
		{
			get { return true; }
		}

		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			return CloneTo(job, isMove, out cloned, parentColumnName, newParent, null);
		}

		/// <summary>
		/// Without copyData everything is kept. When cloned is false, the returned object is used
		/// without the adjustments below.
		/// </summary>
		internal CostItemProgress CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent, TimesheetCopyData copyData)
		{
			CostItemProgress cpi = (CostItemProgress) base.CloneTo (job, isMove, out cloned, parentColumnName, newParent);
			if (cloned)
			{
				if (copyData != null)
				{
					if (!copyData.IsOptionSet(TimesheetCopyOptions.TrackingCodeNotes))
					{
						cpi.Comment = null; 
					}
					if (!copyData.IsOptionSet(TimesheetCopyOptions.QuantitiesComplete))
					{
						// Goes through the PeriodQuantity setter, so on a real change it also
						// dirties the clone's timesheet and stamps its security fields.
						cpi.PeriodQuantity = 0;
					}
				}

				// Registers the clone with its timesheet by UID so the new row is saved with it.
				TimesheetFactory.GetFactory ().AddDirtyChild (cpi.TimesheetUID, cpi);
			}
			return cpi;
		}

		internal void SetTimesheetDirty ()
		{
			// Does nothing when the owning timesheet cannot be found.
			Timesheet ts = Timesheet;
			if (ts != null)
				TimesheetFactory.GetFactory ().SetTimesheetDirty (ts);
		}

		public override void UpdateSecurityFields (string userName, DateTime time)
		{
			// The row keeps no security fields of its own; the user name and time go to the owning
			// timesheet, and nothing happens if there is none.
			Timesheet ts = Timesheet;
			if (ts != null)
				ts.UpdateSecurityFields (userName, time);
		}
	}
}
