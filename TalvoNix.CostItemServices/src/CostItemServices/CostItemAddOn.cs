/*
 * Models a single add-on attached to a dependent cost item, with its columns kept in the
 * BusinessObject column store. Each add-on owns two AddOnCost children, one for cost rates and one
 * for billing rates. CreateChildren makes them, or the properties load them on first use. The
 * parent is resolved from CostItemUID and cached, and assigning it subscribes to the parent's
 * CurrencyColumnUpdated event so the add-on's currency columns follow the parent's currency. Edits
 * that affect cost (percent, rates, hours, date range, cost curve) run inside a BatchHelper and
 * mark the parent's costs dirty so the parent recalculates. Subject costs are summed from the
 * parent's subject items, each weighted by how much the add-on's date range overlaps that item's
 * schedule.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using System.Windows.Forms;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Business object for one add-on row; the parent item and the two AddOnCost children are held
	/// in fields and kept in step by the members below.
	/// </summary>
	public class CostItemAddOn : BusinessObject
	{		
		/// <summary>
		/// Cached parent; the ParentItem getter reloads it whenever it is null or its UID no longer
		/// matches the CostItemUID column.
		/// </summary>
		private DependentCostItem mParentItem;

		/// <summary>
		/// Cost-rate child (the factory is called with isBilling false); filled by CreateChildren
		/// or lazily by the AddOnCost getter.
		/// </summary>
		private AddOnCost mAddOnCost;
		/// <summary>
		/// Billing-rate child (the factory is called with isBilling true); filled the same way
		/// through AddOnCostBilling.
		/// </summary>
		private AddOnCost mAddOnCostBilling;

		/// <summary>
		/// Holds the subscribed delegate so the same instance is added to and removed from the
		/// parent's event; null until the first subscription.
		/// </summary>
		private EventHandler<ViewColumnUpdatedEventArgs> mCurrencyColumnUpdatedHandler;

		/// <summary>
		/// Does no setup of its own; no parent, children or defaults are assigned here.
		/// </summary>
		protected internal CostItemAddOn()
		{
		}

		/// <summary>
		/// Clears the cached parent, children and delegate before base disposal.
		/// </summary>
		protected override void Dispose()
		{
			mParentItem = null;

			mAddOnCost = null;
			mAddOnCostBilling = null;

			mCurrencyColumnUpdatedHandler = null;

			base.Dispose();
		}

		/// <summary>
		/// Constructor for a new add-on: writes Description without side effects, then lets Init
		/// assign the parent and copy its defaults, so costItem must not be null.
		/// </summary>
		protected internal CostItemAddOn(Job job, DependentCostItem costItem, string description, CostItemAddOnFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
			Init(job, costItem, true);
		}

		/// <summary>
		/// Constructor for a stored row: the parent is found through the loaded CostItemUID column,
		/// and only the currency subscription is set up; account and cost curve keep their stored
		/// values.
		/// </summary>
		protected internal CostItemAddOn(Job job, object[] columnValues, CostItemAddOnFactory factory) : base(job, columnValues, factory)
		{
			AddCurrencyColumnUpdatedHandler();
		}

		/// <summary>
		/// Runs Init only when the factory supplies default parents, and takes the first
		/// DependentCostItem among them as the parent.
		/// </summary>
		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			if (mFactory.DefaultParentBusinessObjects != null)
			{
				Init(mJob, mFactory.DefaultParentBusinessObjects.OfType<DependentCostItem>().FirstOrDefault(), true);
			}
		}

		/// <summary>
		/// Currency always comes from the parent, matching the read-only CurrencyUID column below.
		/// </summary>
		public override BusinessObject DefaultCurrencyProvider
		{
			get { return ParentItem;}
		}

		/// <summary>
		/// Both children are added so a currency conversion on this add-on also reaches its cost
		/// and billing rows.
		/// </summary>
		protected override ArrayList GetCurrencyLinkedObjects()
		{
			ArrayList linked = base.GetCurrencyLinkedObjects();
			// Copies the base list so adding the children does not change the base's list; starts
			// an empty list when the base returns null.
			linked = linked != null ? new ArrayList(linked) : new ArrayList();
			linked.Add(mAddOnCost);
			linked.Add(mAddOnCostBilling);
			return linked;
		}		

		/// <summary>
		/// Assigns the parent through the ParentItem setter, which rewires the currency handler and
		/// may move the add-on to another job. With setDefaults it copies the parent's default
		/// account (that setter notifies the accounts) and writes the cost curve directly, so the
		/// parent is not marked dirty.
		/// </summary>
		private void Init(Job job, DependentCostItem costItem, bool setDefaults)
		{
			ParentItem = costItem;

			if (setDefaults)
			{
				AccountUID = costItem.DefaultAccountUID;

				// Uses the employed cost-item cost curve of the job the parent belongs to, not
				// necessarily mJob.
				SetColumnValueDirect("CostCurveUID", CostCurveFactory.GetFactory().GetEmployedCostItemCostCurve(costItem.JobAttachedTo).UID);
			}

		}

		/// <summary>
		/// Clones the row through the base, then clones both children onto the clone with
		/// CostItemAddOnUID as their owning column.
		/// </summary>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			CostItemAddOn clone = (CostItemAddOn)base.CloneTo(job, isMove, out cloned, parentColumnName, newParent);

			// Reading AddOnCost here may load it lazily; the children are cloned only when the
			// base reports that a clone was made.
			if (AddOnCost != null && cloned)
			{
				bool childCloned;
				clone.mAddOnCost = (AddOnCost)AddOnCost.CloneTo(job, isMove, out childCloned, "CostItemAddOnUID", clone);
				clone.mAddOnCostBilling = (AddOnCost)AddOnCostBilling.CloneTo(job, isMove, out childCloned, "CostItemAddOnUID", clone);
			}

			// Rebinds the clone to the parent named by its own CostItemUID and subscribes it to
			// that parent's currency events, leaving account and cost curve as copied.
			clone.Init(job, clone.ParentItem, false);

			// The cloned row now counts toward its account, so that account is told to update its
			// utilization.
			if (clone.AccountUID != Guid.Empty)
			{
				AccountFactory.GetFactory().GetAccount(clone.mJob, clone.AccountUID).OnUtilizationUpdated(false, true);
			}

			return clone;
		}

		/// <summary>
		/// No dedicated record dialog is offered for add-ons.
		/// </summary>
		public override Type GetRecordDialogType()
		{
			return null;
		}

		/// <summary>
		/// Removing before adding keeps at most one subscription even when this runs again for the
		/// same parent.
		/// </summary>
		private void AddCurrencyColumnUpdatedHandler()
		{
			DependentCostItem costItem = ParentItem;
			if (costItem != null)
			{
                if (mCurrencyColumnUpdatedHandler == null)
                {
                    mCurrencyColumnUpdatedHandler = HandleCurrencyColumnUpdated;
                }
				costItem.CurrencyColumnUpdated -= mCurrencyColumnUpdatedHandler;
				costItem.CurrencyColumnUpdated += mCurrencyColumnUpdatedHandler;
			}
		}

		/// <summary>
		/// Does nothing when no delegate was ever created or there is no parent.
		/// </summary>
		private void RemoveCurrencyColumnUpdatedHandler()
		{
			DependentCostItem costItem = ParentItem;
			if (costItem != null && mCurrencyColumnUpdatedHandler != null)
			{
				costItem.CurrencyColumnUpdated -= mCurrencyColumnUpdatedHandler;
			}
		}

		/// <summary>
		/// Events from any object other than the current parent are ignored. A refresh-only event
		/// just re-reads the values; any other event multiplies the currency-dependent values by
		/// e.Factor.
		/// </summary>
		private void HandleCurrencyColumnUpdated(object sender, ViewColumnUpdatedEventArgs e)
		{
			if (sender == ParentItem)
			{
				if (e.RefreshOnly)
				{
					RefreshCurrencyDependentColumns();
				}
				else
				{
					ConvertCurrencyDependentColumnValues(this, e.Factor);
				}
			}
		}

		/// <summary>
		/// Creates only the children that are missing, so calling it again keeps existing rows.
		/// </summary>
		protected override void CreateChildren()
		{
			if (mAddOnCost == null)
			{
				mAddOnCost = AddOnCostFactory.GetFactory().CreateAddOnCost(mJob, this, false);
			}
			if (mAddOnCostBilling == null)
			{
				mAddOnCostBilling = AddOnCostFactory.GetFactory().CreateAddOnCost(mJob, this, true);
			}
			// When the parent cannot take added costs, category 0 of both children is set to 100
			// percent.
			if (ParentItem != null && !ParentItem.CanAddCosts)
			{
				mAddOnCost.SetPercent(0, 100);
				mAddOnCostBilling.SetPercent(0, 100);
			}
			// Stamps the current request's user and time, which also reaches the parent through
			// the override below.
			UpdateSecurityFields(BusinessObjectFactory.CurrentBusinessRequest.UserName, BusinessObjectFactory.CurrentRequest.Time);
		}

		/// <summary>
		/// Stamps the parent as well, so an edit to the add-on records the same user and time on
		/// its parent item.
		/// </summary>
		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			base.UpdateSecurityFields(userName, time);
			if (ParentItem != null)
			{
				ParentItem.UpdateSecurityFields(userName, time);
			}
		}

		/// <summary>
		/// Loaded on first access; deleted add-ons skip the lookup and may return null.
		/// </summary>
		public AddOnCost AddOnCost
		{
			get
			{
				if (mAddOnCost == null && !IsDeleted)
				{
					mAddOnCost = AddOnCostFactory.GetFactory().GetAddOnCost(mJob, this, false);
					if (mAddOnCost == null)
					{
						// On the business thread this recreates the children and fills mAddOnCost;
						// otherwise it throws.
						HandleMissingAddOns();
					}
				}
				return mAddOnCost;
			}
		}

		/// <summary>
		/// Billing counterpart of AddOnCost with the same lazy load and missing-row handling.
		/// </summary>
		public AddOnCost AddOnCostBilling
		{
			get
			{
				if (mAddOnCostBilling == null && !IsDeleted)
				{
					mAddOnCostBilling = AddOnCostFactory.GetFactory().GetAddOnCost(mJob, this, true);
					if (mAddOnCostBilling == null)
					{
						HandleMissingAddOns();
					}
				}
				return mAddOnCostBilling;
			}
		}

		/// <summary>
		/// On the business object thread a missing child is logged and both missing children are
		/// created; on any other thread an exception is thrown.
		/// </summary>
		private void HandleMissingAddOns()
		{
			string message = "Attempted to access AddOnCost before init";
			if (BusinessObjectFactory.IsBusinessObjectThread)
			{
				LogManager.Log(Level.Error, message);
				CreateChildren();
			}
			else
			{
				throw new Exception(message);
			}
		}

		/// <summary>
		/// Reads from the cost-rate child only.
		/// </summary>
		public bool GetIsPercent(int costCategoryIndex)
		{
			return AddOnCost.GetIsPercent(costCategoryIndex);
		}

		public double GetPercent(int costCategoryIndex)
		{
			return AddOnCost.GetPercent(costCategoryIndex);
		}

		internal void SetPercentFromMarkup(double percent, bool isBilling)
		{
			(isBilling ? AddOnCostBilling : AddOnCost).SetPercent(0, percent);
		}

		/// <summary>
		/// Grouped in one batch across cost item and add-on factories so the percent change and the
		/// parent's dirty marking are handled together; ParentItem must not be null.
		/// </summary>
		public void SetPercent(int costCategoryIndex, double percent)
		{
            using (new BatchHelper(mJob, CostItemFactory.GetFactory(), mFactory))
            {
                AddOnCost.SetPercent(costCategoryIndex, percent);
                ParentItem.SetCostsDirty();
            }
		}

		/// <summary>
		/// Delegates to the cost-rate child with a scale of -1.
		/// </summary>
		public double GetTotalCost(int scale, int categoryIndex)
		{
			return AddOnCost.GetTotalCost(-1, categoryIndex);
		}

		/// <summary>
		/// Writes the category total on the cost-rate child, then marks the parent so it
		/// recalculates.
		/// </summary>
		public void SetTotalCost(int scale, int categoryIndex, double newCost)
		{
			AddOnCost.SetTotalCost(categoryIndex, newCost);
			ParentItem.SetCostsDirty();
		}

		/// <summary>
		/// With custom categorization, the whole category-0 total goes into the parent's target
		/// category and the array is then summarized; for example target index 5 and a total of 200
		/// set costs[5] to 200 before summarizing.
		/// </summary>
		public double[] GetTotalCosts()
		{
			double[] costs;
			if (mParentItem.UseCustomCostCategorization)
			{
				costs = new double[CostCategoryManager.NumberOfCostCategories];
				costs[mParentItem.TargetCostCategoryIndex] = GetTotalCost(-1, 0);
				CostCategoryManager.Summarize(costs);
			}
			else
			{
				costs = AddOnCost.GetTotalCosts();
			}
			return costs;
		}
		
		/// <summary>
		/// Falls back to the parent's default account when this add-on has none.
		/// </summary>
		public virtual Guid GetUtilizationAccountUID()
		{
			Guid addOnUID = AccountUID;
			return (addOnUID != Guid.Empty) ? addOnUID : ParentItem.DefaultAccountUID;
		}

		/// <summary>
		/// Covers every cost source, with cost chosen as the output type.
		/// </summary>
		public double[] GetSubjectCosts()
		{
			return GetSubjectCosts(null, false);
		}

		/// <summary>
		/// Determines the subject costs for the item addon. The parent item's subject cost type
		/// selects cost or billing rates; otherwise the requested output type decides.
		/// </summary>
		public double[] GetSubjectCosts(CostSource costSource, bool outputIsBilling)
		{
			bool useBillingRates;
			if (ParentItem.SubjectCostTypeId == (int)CostsType.Cost)
			{
				useBillingRates = false;
			}
			else if (ParentItem.SubjectCostTypeId == (int)CostsType.Billing)
			{
				useBillingRates = true;
			}
			else
			{
				useBillingRates = outputIsBilling;
			}

			// Starts from an array sized and laid out by CostCategoryManager.
			double[] costs = CostCategoryManager.CreateCostsArray();
			DependentCostItem orderedParent = ParentItem;
			// Only dependent leaf subject items contribute, optionally filtered to one cost
			// source, and each is scaled by its date-range weight; items with zero weight are
			// skipped.
			foreach (CostItem item in orderedParent.SubjectItems)
			{
				if (item.IsDependentSubjectItemLeaf)
				{
					if (costSource == null || item.CostSource == costSource)
					{
						double weight = GetSubjectItemWeight(item);
						if (weight > 0)
						{
							double[] sourceArray;
							if (useBillingRates)
							{
								// Parents using pay cost sum pay costs; the others sum total
								// costs, for the rate type chosen above.
								if (orderedParent.UsesPayCost)
								{
									sourceArray = item.GetPayCostsBilling(false);
								}
								else
								{
									sourceArray = item.GetTotalCostsBilling(false);
								}
							}
							else
							{
								if (orderedParent.UsesPayCost)
								{
									sourceArray = item.GetPayCosts(false);
								}
								else
								{
									sourceArray = item.GetTotalCosts(false);
								}
							}
							// Weighted accumulation per element: weight 0.5 and a source of [100,
							// 40] add [50, 20].
							for (int i = 0; i < sourceArray.Length; i++)
							{
								costs[i] += weight * sourceArray[i];
							}
						}
					}
				}
			}

			// The parent may adjust the sums before they are returned.
			orderedParent.AdjustAddOnSubjectCosts(this, costSource, costs, outputIsBilling);

			// For a markup parent with no source filter, the category-0 sum is cached on the
			// parent as its cost or billing subject total.
			if (costSource == null && orderedParent is MarkupCostItem)
			{
				if (outputIsBilling)
				{
					((MarkupCostItem)orderedParent).mSubjectTotalCostBilling = costs[0];
				}
				else
				{
					((MarkupCostItem)orderedParent).mSubjectTotalCost = costs[0];
				}
			}

			return costs;
		}

		/// <summary>
		/// Owner column linking the add-on to its parent cost item.
		/// </summary>
		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
		public Guid CostItemUID
		{
			get
			{
				return GetColumnGuid("CostItemUID");
			}
			set
			{
				SetColumnValueDirect("CostItemUID", value);
			}
		}

		/// <summary>
		/// The as-cast yields null when the UID finds no item or finds one that is not a
		/// DependentCostItem.
		/// </summary>
		public DependentCostItem ParentItem
		{
			get
			{
				if (mParentItem == null || !CostItemUID.Equals(mParentItem.UID))
				{
					mParentItem = CostItemFactory.GetFactory().GetCostItem(mJob, CostItemUID) as DependentCostItem;
				}
				return mParentItem;
			}
			// Drops the old parent's subscription and the cache first. A null value clears the
			// link, a parent in the same job just stores its UID, and a parent in another job gets
			// a clone of this add-on in that job while this one is deleted.
			set
			{
				RemoveCurrencyColumnUpdatedHandler();

				mParentItem = null;
				if (value == null)
				{
					CostItemUID = Guid.Empty;
				}
				else if (value.JobAttachedTo == mJob)
				{
					CostItemUID = value.UID;
				}
				else
				{
					using (new BatchHelper(value.JobAttachedTo, mFactory))
					{
						CostItemAddOn copy = (CostItemAddOn)CloneTo(value.JobAttachedTo, false);
						copy.CostItemUID = value.UID;
					}
					Delete();
				}

				// Subscribes to whatever ParentItem now resolves to.
				AddCurrencyColumnUpdatedHandler();
			}
		}

		/// <summary>
		/// Captures the parent before deleting so PostDelete can still mark it dirty, then
		/// unsubscribes and deletes both children with this add-on as caller.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			object[] undeleteArgs = new object[] {ParentItem};
			RemoveCurrencyColumnUpdatedHandler();
			AddOnCost.Delete(this);
			AddOnCostBilling.Delete(this);
			return undeleteArgs;
		}

		/// <summary>
		/// Receives the parent captured by DeleteEx; the parent recalculates and the add-on's
		/// account updates its utilization.
		/// </summary>
		protected override void PostDelete(object caller, object[] args)
		{
			DependentCostItem ci = args[0] as DependentCostItem;
			if (ci != null)
			{
				ci.SetCostsDirty();
			}

			Guid utilizationAccountUID = AccountUID;
			if (utilizationAccountUID != Guid.Empty)
			{
				AccountFactory.GetFactory().GetAccount(mJob, utilizationAccountUID).OnUtilizationUpdated(false, true);
			}
		}

		/// <summary>
		/// Undelete info for the add-on together with its cost-rate child.
		/// </summary>
		public override UndeleteInfo GetUndeleteInfo()
		{
			return new UndeleteInfo(this, new BusinessObject[] {AddOnCost});
		}

		/// <summary>
		/// Opts this object into snapshot storage.
		/// </summary>
		public override bool UseSnapshots
		{
			get { return true; }
		}

		/// <summary>
		/// Stores the snapshot on the cost-rate child.
		/// </summary>
		protected override void StoreSnapshotEx(Guid snapshotId)
		{
            AddOnCost.StoreSnapshot(snapshotId);
		}

		/// <summary>
		/// Restores both children in one batch, then marks the parent dirty so its totals follow
		/// the restored values.
		/// </summary>
		protected override void RestoreSnapshotEx(Guid snapshotId)
		{
            using (new BatchHelper(mJob, AddOnCostFactory.GetFactory()))
            {
                AddOnCost.RestoreSnapshot(snapshotId);
                AddOnCostBilling.RestoreSnapshot(snapshotId);
                ParentItem.SetCostsDirty();
            }
		}
		public override void RemoveSnapshot(Guid snapshotId)
		{
			AddOnCost.RemoveSnapshot(snapshotId);
		}

		/// <summary>
		/// Recomputes both children and marks the parent dirty; called after rate, hour and
		/// date-range changes.
		/// </summary>
		public void HandleCostItemChanged()
		{
            AddOnCost.UpdateCosts();
            AddOnCostBilling.UpdateCosts();
            ParentItem.SetCostsDirty();
		}

		/// <summary>
		/// Adds each category's total to the caller's array, which must cover every category index.
		/// Only categories without children go into the running total, so a parent category of 30
		/// over children of 10 and 20 counts 30, not 60.
		/// </summary>
		public void GetCostContribution(double[] costs, bool useBillingRates)
		{
			double totalCost = 0;
			AddOnCost addOnCost = useBillingRates ? AddOnCostBilling : AddOnCost;
			foreach (CostCategory category in CostCategoryManager.CostCategories) 
			{
				int categoryIndex = category.Index;
				double cost = addOnCost.GetTotalCost(-1, categoryIndex);
				costs[categoryIndex] += cost;
				if (!category.HasChildren)
				{
					totalCost += cost;
				}
			}
			// The sum is stored in TotalCost or TotalCostBilling, matching the rate set used.
			if (!useBillingRates)
			{
				TotalCost = totalCost;
			}
			else
			{
			    TotalCostBilling = totalCost;
			}			
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 1, IsDisplayField = true)]
		public string Description
		{
			get
			{
				return GetColumnString("Description");
			}
			set
			{
				SetColumnValueDirect("Description", value);
			}
		}

		/// <summary>
		/// When the parent is of type T, the change runs in a batch and children are recomputed
		/// only if the stored value actually changed. For any other parent the value is stored with
		/// no recomputation.
		/// </summary>
		private void UpdateCosts<T>(string changedColumnName, string otherColumnName, double value) where T : DependentCostItem
		{
			if (ParentItem is T)
			{
				using (new BatchHelper(mJob, CostItemFactory.GetFactory(), mFactory, AddOnCostFactory.GetFactory()))
				{
					if (SetColumnValueDirect(changedColumnName, value))
					{
						HandleCostItemChanged();
                        ParentItem.SetCostsDirty();
					}
				}
			}
			else
			{
				SetColumnValueDirect(changedColumnName, value);
			}
		}

		/// <summary>
		/// Read-only in the UI; written through UpdateCosts, which recomputes only under a man-hour
		/// parent.
		/// </summary>
		[DatabaseColumn("TotalManHours", SqlDbType.Float, 8, HumanReadableIndex = 2, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double TotalManHours
		{
			get
			{
				return GetColumnDouble("TotalManHours");
			}
			set
			{
				UpdateCosts<ManHoursDependentCostItem>("TotalManHours", "CostPerManHour", value);
			}
		}
        
		/// <summary>
		/// Editable only under a man-hour parent (see IsColumnReadOnly) and converted with currency
		/// changes.
		/// </summary>
		[DatabaseColumn("CostPerManHour", SqlDbType.Float, 8, HumanReadableIndex = 3, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("CostPerManHour", ViewDependency.Currency)]
		public double CostPerManHour
		{
			get
			{
				return GetColumnDouble("CostPerManHour");
			}
			set
			{
				UpdateCosts<ManHoursDependentCostItem>("CostPerManHour", "TotalManHours", value);
			}
		}
        
		/// <summary>
		/// Equipment-hour counterpart of TotalManHours, recomputing only under an equipment-hour
		/// parent.
		/// </summary>
		[DatabaseColumn("TotalEquipHours", SqlDbType.Float, 8, HumanReadableIndex = 4, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double TotalEquipHours
		{
			get
			{
				return GetColumnDouble("TotalEquipHours");
			}
			set
			{
				UpdateCosts<EquipHoursDependentCostItem>("TotalEquipHours", "CostPerEquipHour", value);
			}
		}
        
		/// <summary>
		/// Editable only under an equipment-hour parent.
		/// </summary>
		[DatabaseColumn("CostPerEquipHour", SqlDbType.Float, 8, HumanReadableIndex = 5, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("CostPerEquipHour", ViewDependency.Currency)]
		public double CostPerEquipHour
		{
			get
			{
				return GetColumnDouble("CostPerEquipHour");
			}
			set
			{
				UpdateCosts<EquipHoursDependentCostItem>("CostPerEquipHour", "TotalEquipHours", value);
			}
		}
		
		/// <summary>
		/// Filled by GetCostContribution when cost rates are used.
		/// </summary>
		[DatabaseColumn("TotalCost", SqlDbType.Float, 8, HumanReadableIndex = 7, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("TotalCost", ViewDependency.Currency)]
		public double TotalCost
		{
			get
			{
				return GetColumnDouble("TotalCost");
			}
			set
			{
				SetColumnValueDirect("TotalCost", value);
			}
		}

		/// <summary>
		/// Billing rate per man-hour; edits recompute only under a man-hour parent.
		/// </summary>
		[DatabaseColumn("BillingPerManHour", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 20.01f)]
		[ViewDependentColumn("BillingPerManHour", ViewDependency.Currency)]
		public double BillingPerManHour
		{
			get
			{
				return GetColumnDouble("BillingPerManHour");
			}
			set
			{
				UpdateCosts<ManHoursDependentCostItem>("BillingPerManHour", "TotalManHours", value);
			}
		}

		/// <summary>
		/// Billing rate per equipment hour; edits recompute only under an equipment-hour parent.
		/// </summary>
		[DatabaseColumn("BillingPerEquipHour", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 20.02f)]
		[ViewDependentColumn("BillingPerEquipHour", ViewDependency.Currency)]
		public double BillingPerEquipHour
		{
			get
			{
				return GetColumnDouble("BillingPerEquipHour");
			}
			set
			{
				UpdateCosts<EquipHoursDependentCostItem>("BillingPerEquipHour", "TotalEquipHours", value);
			}
		}
		      
		/// <summary>
		/// Not stored in the database; filled by GetCostContribution when billing rates are used.
		/// </summary>
		[DatabaseColumn("TotalCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 20.03f)]
		[ViewDependentColumn("TotalCostBilling", ViewDependency.Currency)]
		public double TotalCostBilling
		{
			get
			{
				return GetColumnDouble("TotalCostBilling");
			}
			set
			{
				SetColumnValueDirect("TotalCostBilling", value);
			}
		}

		/// <summary>
		/// Not stored and has no setter; the value is taken from the parent.
		/// </summary>
		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", HumanReadableIndex = 3.01f, IsNullAllowed = false, EnablingProperty = "IsCurrencyUIDEnabled", IsCurrencyColumn = true, IsReadOnly = true)]
		public override Guid CurrencyUID
		{
			get
			{
				return ParentItem.CurrencyUID;
			}
		}

		/// <summary>
		/// Virtual indexed column: each index returns that category's total from the cost-rate
		/// child.
		/// </summary>
		[DatabaseColumn("_Cost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 103)]
		[ViewDependentColumn("_Cost@", ViewDependency.Currency, NumberOfIndices = 103)]
		public double GetCost(int index)
		{
			return GetTotalCost(-1, index);
		}

		/// <summary>
		/// True only for a leaf parent whose cost source is a detail source.
		/// </summary>
		[DatabaseColumn("IsActiveCostSource", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool IsActiveCostSource
		{
			get
			{
				DependentCostItem depItem = ParentItem;
				return depItem != null && depItem.IsLeaf && depItem.CostSource != null && depItem.CostSource.IsDetail;
			}
		}

		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 8)]
		public Guid UserTag1UID
		{
			get
			{
				return GetColumnGuid("UserTag1UID");
			}
			set
			{
				SetColumnValueDirect("UserTag1UID", value);
			}
		}
       
		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 9)]
		public Guid UserTag2UID
		{
			get
			{
				return GetColumnGuid("UserTag2UID");
			}
			set
			{
				SetColumnValueDirect("UserTag2UID", value);
			}
		}

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 10)]
		public Guid UserTag3UID
		{
			get
			{
				return GetColumnGuid("UserTag3UID");
			}
			set
			{
				SetColumnValueDirect("UserTag3UID", value);
			}
		}

		/// <summary>
		/// A real change marks an already cached parent dirty; an unloaded parent is not fetched
		/// here.
		/// </summary>
		[DatabaseColumn("CostCurveUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.CostCurveFactory", HumanReadableIndex = 11)]
		public Guid CostCurveUID
		{
			get
			{
				return GetColumnGuid("CostCurveUID");
			}
			set
			{
                if(SetColumnValueDirect("CostCurveUID", value))
                {
                    if(mParentItem != null)
                    {
                        using(new BatchHelper(mJob, mFactory))
                        {
                            mParentItem.SetCostsDirty();
                        }
                    }
                }
			}
		}
        
		[DatabaseColumn("CostDriverUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.CostDriverFactory", HumanReadableIndex = 12)]
		public Guid CostDriverUID
		{
			get
			{
				return GetColumnGuid("CostDriverUID");
			}
			set
			{
				SetColumnValueDirect("CostDriverUID", value);
			}
		}

		/// <summary>
		/// Resolves the driver from CostDriverUID, returning null for an empty UID; assigning null
		/// clears the UID.
		/// </summary>
		public CostDriver CostDriver
		{
			get
			{
				if (CostDriverUID.Equals(Guid.Empty))
				{
					return null;
				}
				return CostDriverFactory.GetFactory().GetCostDriver(mJob, CostDriverUID);
			}
			set
			{
				if (value == null)
				{
					CostDriverUID = Guid.Empty;
				}
				else
				{
					CostDriverUID = value.UID;
				}
			}
		}

		/// <summary>
		/// On assignment, both the previous and the new account, when not empty, are told to update
		/// their utilization.
		/// </summary>
		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", PickRegisterImageName = "FoundationSetupData.svg", IsPickSettingColumnValue = true, HumanReadableIndex = 13)]
		public Guid AccountUID
		{
			get
			{
				return GetColumnGuid("AccountUID");
			}
			set
			{
				Guid origUID = AccountUID;
				SetColumnValueDirect("AccountUID", ConvertGuid(value));
				Guid newUID = AccountUID;
				if (origUID != Guid.Empty)
				{
					AccountFactory.GetFactory().GetAccount(mJob, origUID).OnUtilizationUpdated(false, true);
				}
				if (newUID != Guid.Empty)
				{
					AccountFactory.GetFactory().GetAccount(mJob, newUID).OnUtilizationUpdated(false, true);
				}
			}
		}
        
		/// <summary>
		/// Stored in UTC.
		/// </summary>
		[DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsDateDefaultNow = true)]
		public DateTime LastChanged
		{
			get
			{
				return GetColumnDateTime("LastChanged");
			}
			set
			{
				SetColumnValueDirect("LastChanged", value.ToUniversalTime());
			}
		}
        
		[DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50)]
		public string LastChangedBy
		{
			get
			{
				return GetColumnString("LastChangedBy");
			}
			set
			{
				SetColumnValueDirect("LastChangedBy", value);
			}
		}

		/// <summary>
		/// Lower bound of the add-on's active range; writes go through SetDateRangeColumnValue.
		/// </summary>
		[DatabaseColumn("RangeFrom", SqlDbType.DateTime, 8, HumanReadableIndex = 1.5f, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime RangeFrom
		{
			get
			{
				return GetColumnDateTime("RangeFrom");
			}
			set
			{
				SetDateRangeColumnValue("RangeFrom", value);
			}
		}
       
		/// <summary>
		/// Upper bound of the add-on's active range; writes go through SetDateRangeColumnValue.
		/// </summary>
		[DatabaseColumn("RangeTo", SqlDbType.DateTime, 8, HumanReadableIndex = 1.6f, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime RangeTo
		{
			get
			{
				return GetColumnDateTime("RangeTo");
			}
			set
			{
				SetDateRangeColumnValue("RangeTo", value);
			}
		}

		/// <summary>
		/// Acts only on the two range columns. A real change recomputes IsDelta, refreshes the
		/// children and marks the parent dirty, all in one batch.
		/// </summary>
		private void SetDateRangeColumnValue(string columnName, DateTime value)
		{
			if (columnName == "RangeFrom" || columnName == "RangeTo")
			{
				bool changedColumnValue = false;
                using (new BatchHelper(mJob, mFactory, AddOnCostFactory.GetFactory()))
				{
					changedColumnValue = SetColumnValueDirect(columnName, value);
					if (changedColumnValue)
					{
						CalculateIsDelta();
						HandleCostItemChanged();
						ParentItem.SetCostsDirty();
					}
				}

				// The notice appears after the batch closes, only when user interaction is allowed
				// and the current request is not an undo.
				if (changedColumnValue && UIHelper.IsUserInteractionAllowed && BusinessObjectFactory.CurrentBusinessRequest != null && BusinessObjectFactory.CurrentBusinessRequest.UndoOfRequestUID == Guid.Empty)
				{
					string message = string.Format(UIContent.CostItemAddOnDateRangeChanged, GetHumanReadableName("RangeFrom"), GetHumanReadableName("RangeTo"));
					BubbleHelp.Show("CostItemAddOnDateRangeChanged", message);
				}
			}
		}

		/// <summary>
		/// Reports the stored validation flag without revalidating.
		/// </summary>
		public override bool IsValidated
		{
			get
			{
				return mIsValidated;
			}
		}

		/// <summary>
		/// Flags a negative range only when both bounds are set; a range with one open end passes.
		/// </summary>
		public override void Validate(ValidationResult result)
		{
			base.Validate(result);

			if (!Equals(RangeFrom, DataAccessManager.EmptyDateTime) && !Equals(RangeTo, DataAccessManager.EmptyDateTime))
			{
				if (RangeFrom > RangeTo)
				{
					result.AddError("RangeFrom", GetHumanReadableName("RangeFrom"), string.Format(UIContent.CostItemAddOnDateRangeNegative, GetHumanReadableName("RangeFrom"), GetHumanReadableName("RangeTo")));
				}
			}
		}

		/// <summary>
		/// Returns 1 when no range is set. Otherwise the result is the share of the item's schedule
		/// that falls inside the range, or 0 when the item is unscheduled, has no start or finish,
		/// or lies outside the range.
		/// </summary>
		internal double GetSubjectItemWeight(CostItem ci)
		{
		    double weight = 0;
		    DateTime rangeFrom = RangeFrom;
		    DateTime rangeTo = RangeTo;

            if (DataAccessManager.EmptyDateTime.Equals(rangeFrom) && DataAccessManager.EmptyDateTime.Equals(rangeTo))
            {
                weight = 1;
            }
            else
            {
                // An item that is not scheduled itself counts as scheduled when the schedule it
                // rolls up to is; its own Start and Finish are still used.
                bool isScheduled = ci.IsScheduled;
                if (!isScheduled)
                {
                    CostItem parentSchedule = ci.GetParentScheduleRolledUpTo();
                    isScheduled = parentSchedule != null && parentSchedule.IsScheduled;
                }

                if (isScheduled)
                {
                    DateTime itemStart = ci.Start;
                    DateTime itemFinish = ci.Finish;

                    if (itemStart != DataAccessManager.EmptyDateTime && itemFinish != DataAccessManager.EmptyDateTime)
                    {
                        if (rangeTo == DataAccessManager.EmptyDateTime || rangeTo >= itemStart)
                        {
                            if (rangeFrom == DataAccessManager.EmptyDateTime || rangeFrom <= itemFinish)
                            {
                                // The full span is taken before clipping; the start and finish are
                                // then clipped to the range.
                                TimeSpan totalDiff = itemFinish - itemStart;
                                if (rangeFrom != DataAccessManager.EmptyDateTime && rangeFrom > itemStart)
                                {
                                    itemStart = rangeFrom;
                                }
                                if (rangeTo != DataAccessManager.EmptyDateTime && rangeTo < itemFinish)
                                {
                                    itemFinish = rangeTo;
                                }
                                TimeSpan diff = itemFinish - itemStart;
                                // Example: an item running day 1 to day 10 with a range of day 4
                                // to day 20 gives (6 + 1) / (9 + 1) = 0.7.
                                weight = (diff.TotalDays + 1) / (totalDiff.TotalDays + 1); // add 1 so that nominal dates (no time) give a nonzero factor)
                            }
                        }
                    }
                }			
            }
		    return weight;
		}

		/// <summary>
		/// Range columns are locked under markup parents and, off the business thread, without the
		/// Estimating module; rate columns are locked when the parent's type does not match.
		/// </summary>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			if (columnName == "RangeFrom" || columnName == "RangeTo")
			{
				if (ParentItem is MarkupCostItem)
				{
					return true;
				}
				if (!BusinessObjectFactory.IsBusinessObjectThread && !SecurityManager.Instance.HasModule(ModuleFlags.Estimating))
				{
					return true;
				}
			}
			if (columnName == "CostPerManHour" && !(ParentItem is ManHoursDependentCostItem))
			{
				return true;
			}
			if (columnName == "CostPerEquipHour" && !(ParentItem is EquipHoursDependentCostItem))
			{
				return true;
			}
			return base.IsColumnReadOnly(columnName, inputSource);
		}

		/// <summary>
		/// Hour and rate columns that do not fit the parent's type display as empty.
		/// </summary>
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			if (!(ParentItem is ManHoursDependentCostItem))
			{
				if (columnName == "TotalManHours" || columnName == "CostPerManHour")
				{
					return null;
				}
			}
			if (!(ParentItem is EquipHoursDependentCostItem))
			{
				if (columnName == "TotalEquipHours" || columnName == "CostPerEquipHour")
				{
					return null;
				}
			}
			return base.GetDisplayColumnValueEx(info, columnName);
		}

		/// <summary>
		/// Set by CalculateIsDelta whenever a range bound changes.
		/// </summary>
		[DatabaseColumn("IsDelta", SqlDbType.Bit, 1, IsDelta = true)]
		public override bool IsDelta
		{
			get
			{
				return GetColumnBool("IsDelta");
			}
			set
			{
				SetColumnValueDirect("IsDelta", value);
			}
		}

		/// <summary>
		/// True when either range bound is set.
		/// </summary>
		private void CalculateIsDelta()
		{
			IsDelta = !Equals(RangeFrom, DataAccessManager.EmptyDateTime) || !Equals(RangeTo, DataAccessManager.EmptyDateTime);
		}

		/// <summary>
		/// Produces the readable name and quoted description, followed by " on " and the parent
		/// when one exists.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0} '{1}'", ReadableName, Description);
			if (ParentItem != null)
			{
				sb.AppendFormat(" on {0}", ParentItem);
			}
			return sb.ToString();
		}
	}
}
