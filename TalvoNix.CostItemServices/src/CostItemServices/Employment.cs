using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TalvoNix.CostItemServices
{
	public partial class Employment: BusinessObject, ICostItem, IDeltaCosts, IAccountUtilizationCostItem, Parametric.ICostItemAssemblyEmploymentComponent, DataFoundationServices.IQuantityRollUpItem
	{
		/// <summary>
		/// Lazily filled cache of the owning cost item; the CostItem getter fills it from
		/// CostItemUID, and the CostItemUID setter and Dispose reset it.
		/// </summary>
		protected CostItem mCostItem;
		/// <summary>
		/// Gate for SetCostsDirty(CostItem): while false, no cost item is marked dirty from this
		/// row.
		/// </summary>
		protected bool mIsInitialized;
		/// <summary>
		/// Names of fields flagged as delta by AddIsDelta; GetFieldIsDelta and GetDeltaFields treat
		/// a null set as "no delta fields", but AddIsDelta needs it to exist.
		/// </summary>
		protected HashSet<string> mDeltaFields;
		/// <summary>
		/// Per-scale sets of delta cost-category indexes, stored at position scale - 1, so scale 1
		/// is element 0.
		/// </summary>
		protected HashSet<int>[] mDeltaCostsByScale;
		/// <summary>
		/// Per-scale sets of delta billing drivers, indexed the same 1-based way as
		/// mDeltaCostsByScale.
		/// </summary>
		protected HashSet<BillingInfoDrivers>[] mDeltaBillingFieldsByScale;
		/// <summary>
		/// Delta description text; null means not yet built, and UpdateIsDeltaText builds it on
		/// first request.
		/// </summary>
		protected string mIsDeltaText;

		/// <summary>
		/// Raised only through OnCostsUpdated, with this employment as sender.
		/// </summary>
		public event EventHandler CostsUpdated;

		#region Options Buttons

		/// <summary>
		/// Drops the cached cost item reference before the base disposal runs, so this row stops
		/// pointing at it.
		/// </summary>
		protected override void Dispose()
		{
			mCostItem = null;

			base.Dispose();
		}

		#endregion

		#region Constructors

		protected internal Employment()
		{
		}

		/// <summary>
		/// Builds the row from stored column values supplied by the factory.
		/// </summary>
		protected internal Employment(Job job, object[] columnValues, EmploymentFactory factory)
			: base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// The costItem argument is not stored; CostItem is resolved later from CostItemUID.
		/// </summary>
		protected internal Employment(Job job, CostItem costItem, EmploymentFactory factory) :
			base(job, factory)
		{
		}

		/// <summary>
		/// RowNumber 0 is replaced by -1 before the base defaults run, and the two utilization
		/// columns are zeroed afterwards so they win over any base default.
		/// </summary>
		protected override void SetDefaultValues()
		{
			// Writing through SetColumnValueDirect bypasses SetRowNumber, so no sibling
			// renumbering happens here.
			if (RowNumber == 0)
				SetColumnValueDirect("RowNumber", -1);

			base.SetDefaultValues();

			SetColumnValueDirect("SubjectUtilization", 0);
			SetColumnValueDirect("AddOnQuantity", 0);
		}

		/// <summary>
		/// Empty hook for derived types, called with the cost item and a flag telling whether the
		/// call follows a clone.
		/// </summary>
		protected internal virtual void Init(CostItem costItem, bool afterClone)
		{
		}

		/// <summary>
		/// Cost-item-assembly employment previews suppress the Excel link-deleted message; a null
		/// CostItem falls through to the base message.
		/// </summary>
		public override void ShowExcelLinkDeletedMessage(string columnName)
		{
			if (CostItem?.IsCostItemAssemblyEmploymentPreview ?? false)
				return;

			base.ShowExcelLinkDeletedMessage(columnName);
		}

		protected override void LinkCheckEx(string columnName)
		{
			// Checks for calculation links on the column are delegated to the cost item assembly
			// link factory.
			Parametric.CostItemAssemblyCalculationLinkFactory.GetFactory().CalculationLinkCheck(this, columnName);
		}

		/// <summary>
		/// Cleanup runs in a fixed order: calculation links are removed first, then the surviving
		/// cost item's displays are refreshed, then rows that used this one as their source are
		/// detached, and finally both utilization accounts are notified.
		/// </summary>
		protected override void PostDelete(object caller, object[] args)
		{
			Parametric.CostItemAssemblyCalculationLinkFactory.GetFactory().DeleteLinks(this);

			// A cost item that is itself being deleted is skipped, since there is nothing left to
			// refresh.
			if (CostItem != null && !CostItem.IsDeleted)
			{
				CostItem.UpdateDisplayedAssemblyQuantity();
				CostItem.UpdateDisplayedManAndEquipmentCount();
				CostItem.UpdateSecurityFields();
			}

			// Clear all sources if the source is being deleted
			if (CostItem?.IsCostItemAssemblyComponent == true)
			{
				// ToArray takes a snapshot before the loop clears
				// CostItemAssemblySourceEmploymentUID on each source, so the loop never iterates a
				// query whose filter column it is changing.
				foreach (Employment source in mFactory.GetBusinessObjects(mJob, "CostItemAssemblySourceEmploymentUID", UID).OfType<Employment>().ToArray())
					source.CostItemAssemblySourceEmploymentUID = Guid.Empty;
			}

			// Each account is read once into a local, and an empty Guid means "no account", so no
			// lookup is made.
			Guid accountUID = AccountUID;
			if (accountUID != Guid.Empty)
				AccountFactory.GetFactory().GetAccount(mJob, accountUID).OnUtilizationUpdated(true, true);

			Guid fuelAccountUID = FuelAccountUID;
			if (fuelAccountUID != Guid.Empty)
				AccountFactory.GetFactory().GetAccount(mJob, fuelAccountUID).OnUtilizationUpdated(true, true);
		}

		#endregion

		/// <summary>
		/// Picks the unit to show for a resource's employment. Hour is swapped for Each: a resource
		/// whose unit is the job's hour unit yields the Each unit, any other unit is returned
		/// unchanged, and a null resource gives null.
		/// </summary>
		protected internal static UnitOfMeasure GetUnitOfMeasureForEmployment(ResourceServices.Resource resource)
		{
			UnitOfMeasure result = null;

			if (resource != null)
			{
				if (resource.UnitOfMeasure == UnitOfMeasureFactory.GetFactory().GetHourUM(resource.JobAttachedTo))
					// If default resource UM is hour, use Each instead
					result = UnitOfMeasureFactory.GetFactory().GetEachUM(resource.JobAttachedTo);
				else
					result = resource.UnitOfMeasure;
			}

			return result;
		}

		/// <summary>
		/// Returns true when one of the listed cases applies, and the first matching case decides.
		/// GetDisplayStyle turns true into NonContributingStyle and
		/// GetPropertyValueForCustomSummary into a blank summary. Example: a "FuelTotalCost" column
		/// on a forecast-detail item, in a job that tracks by account and excludes forecast fuel,
		/// whose fuel account differs from the cost item default, returns true. A null CostItem
		/// returns true before columnName is ever examined.
		/// </summary>
		private bool IsContributing(string columnName)
		{
			bool isContributing = false;

			if (CostItem == null)
				isContributing = true;  // Home bar or some other operation not in a cost item
			else if (CostItem.IsSuspended ||
				CostItem.CostSource.IsPlug ||
				CostItem.CostSource.IsQuote)
				// All details on plugs are now ignored
				isContributing = true;
			else if (CostItem.IsTakeOffQuantityZero && !CostDriver.IsDuration && QuantityLessWaste.StoredValue != 0)
				// take off quantity == 0
				isContributing = true;
			else if (columnName.StartsWith("Fuel", StringComparison.Ordinal) &&
				mJob.ExcludeForecastItemFuelAccountCost &&
				mJob.IsTrackingByAccount &&
				CostItem.PredefinedID == (int)CostItem.PredefinedItemIds.ForecastDetail &&
				GetFuelAccountUID() != CostItem.DefaultAccountUID)
				// Forecast costs have been excluded on the Employment group setup
				isContributing = true;

			return isContributing;
		}

		/// <summary>
		/// The style is built by OR-ing flags onto the base style, so several markers (allocated,
		/// non-contributing, distribution, warning, cost item assembly) can appear at once.
		/// </summary>
		public override DisplayStyle GetDisplayStyle(string columnName)
		{
			DisplayStyle result = base.GetDisplayStyle(columnName);

			if (CostItem != null && CostItem.IsAllocated)
				result |= DisplayStyle.Allocated;

			// Show red text for cost items which are not contributing to rolled-up costs
			if (IsContributing(columnName))
				result |= DisplayStyle.NonContributingStyle;

			if (IsAllocationDistribution)
				result |= DisplayStyle.Distribution;

			// The warning flag appears only on the cost driver column, and only for rows driven by
			// resource periods whose period count did not match the schedule.
			if (columnName == "CostDriverUID" && IsUsingResourcePeriods && HasPeriodCountMismatch)
				result |= DisplayStyle.Warning;

			if (IsCostItemAssemblyEmployment)
				result |= DisplayStyle.CostItemAssembly;

			// A column allowing calculation links is marked as an assembly column when either this
			// row or, for assembly employments, its source employment holds a link for it.
			if (mFactory.GetColumnInfo(columnName)?.IsCalculationLinkingAllowed == true)
			{
				if (Parametric.CostItemAssemblyCalculationLinkFactory.GetLink(this, columnName) != null)
					result |= DisplayStyle.CostItemAssembly;
				else if (IsCostItemAssemblyEmployment && Parametric.CostItemAssemblyCalculationLinkFactory.GetLink(GetCostItemAssemblySourceEmployment(), columnName) != null)
					result |= DisplayStyle.CostItemAssembly;
			}

			return result;
		}

		// New filters cannot be cached by LookUpSettingsFilter because they may change if other
		// columns are changed
		public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
		{
			// Only three columns get a custom filter; every other column, and any of these three
			// when no condition applies, falls through to the base filter.
			if (columnInfo.mColumnName == "CostCurveUID")
			{
				Filter filter = new Filter();

				// CostItem curves cannot be used on resources, must use at least separate items
				filter.AddCondition("UID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, CostCurveFactory.GetFactory().GetCostItemPeriodsCostCurve(mJob).UID).IsLiteral = true;
				filter.AddCondition("UID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, CostCurveFactory.GetFactory().GetResourcePeriodsCostCurve(mJob).UID).IsLiteral = true;

				return filter;
			}
			else if (columnInfo.mColumnName == "CostDriverUID")
			{
				// On a forecast-detail cost item, the period cost driver is hidden. This check
				// comes first, so a forecast row with a roll-up still keeps the duration driver.
				if (CostItem != null && CostItem.PredefinedID == (int)CostItem.PredefinedItemIds.ForecastDetail)
				{
					Filter filter = new Filter();
					filter.AddCondition("UID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, CostDriverFactory.GetFactory().GetPeriodCostDriver(mJob).UID).IsLiteral = true;
					return filter;
				}
				// Roll up employment cannot use the duration cost driver
				else if (QuantityRollUpUID != Guid.Empty)
				{
					Filter filter = new Filter();
					filter.AddCondition("UID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, CostDriverFactory.GetFactory().GetDurationCostDriver(mJob).UID).IsLiteral = true;
					return filter;
				}
			}
			else if (columnInfo.mColumnName == "UnitOfMeasureUID")
			{
				// A row with a quantity roll-up cannot pick the hour unit, just as CanHaveRollUp
				// refuses rows whose unit is hour.
				if (QuantityRollUpUID != Guid.Empty)
				{
					Filter filter = new Filter();
					filter.AddCondition("UID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, UnitOfMeasureFactory.GetFactory().GetHourUM(mJob).UID).IsLiteral = true;
					return filter;
				}
			}
			return base.GetValidChoicesFilter(columnInfo);
		}

		/// <summary>
		/// Restrictions are checked in priority order. A calculation link locks the column except
		/// for Excel input, a distribution row is locked for every input source including Excel,
		/// and an assembly employment is locked except for Excel input. Only when none of these
		/// apply does the base decide.
		/// </summary>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// Calculation link has priority over all other restrictions
			if (mFactory.GetColumnInfo(columnName)?.IsCalculationLinkingAllowed == true)
			{
				if (inputSource != InputSource.Excel && Parametric.CostItemAssemblyCalculationLinkFactory.GetLink(this, columnName) != null)
					return true;
			}

			// Distribution Employments are completely locked
			if (IsAllocationDistribution)
				return true;

			if (IsCostItemAssemblyEmployment && inputSource != InputSource.Excel)
				return true;

			return base.IsColumnReadOnly(columnName, inputSource);
		}

		/// <summary>
		/// Distribution rows can never be deleted. Assembly employments can be deleted only while
		/// their cost item's assembly employment reports IsEmploymentInProgress; a null chain
		/// counts as not in progress.
		/// </summary>
		public override bool CanBeDeleted
		{
			get
			{
				// Distribution Employments are completely locked
				if (IsAllocationDistribution)
					return false;

				// Can only be deleted while being edited in Parametric Employment UI
				if (IsCostItemAssemblyEmployment && CostItem?.GetCostItemAssemblyEmployment()?.IsEmploymentInProgress != true)
					return false;

				return true;
			}
		}

		// Cannot be exploded if is an employment record
		public bool CanBeExploded => CanBeDeleted && Resource == null && ResourceAssembly != null;

		public override bool IsDefaultDragMove => true;

		/// <summary>
		/// Returning null means no record dialog type is given for this row.
		/// </summary>
		public override Type GetRecordDialogType()
		{
			return null;
		}

		/// <summary>
		/// Raises CostsUpdated only if at least one handler is attached.
		/// </summary>
		protected internal void OnCostsUpdated(EventArgs e)
		{
			if (CostsUpdated != null)
				CostsUpdated(this, e);
		}

		/// <summary>
		/// After the base converts currency values, the delta state is recomputed before the cost
		/// item is marked dirty.
		/// </summary>
		protected override void OnCurrencyColumnUpdated(double factor)
		{
			base.OnCurrencyColumnUpdated(factor);
			UpdateIsDelta();
			SetCostsDirty();
		}

		/// <summary>
		/// Stamps this row first and then passes the same user and time to the cost item, if there
		/// is one.
		/// </summary>
		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			base.UpdateSecurityFields(userName, time);

			CostItem?.UpdateSecurityFields(userName, time);
		}

		/// <summary>
		/// Base employments report a zero unit cost for every scale and category, and the matching
		/// setters below ignore their input.
		/// </summary>
		public virtual UnitQuantity GetUnitCost(int scale, int categoryIndex)
		{
			return ZeroUnitQuantityObject;
		}

		public virtual void SetUnitCost(int scale, int categoryIndex, double newCost)
		{
		}

		/// <summary>
		/// Exposes NumberOfScales, which is 1 unless a derived type overrides it.
		/// </summary>
		public int GetNumberOfScales()
		{
			return NumberOfScales;
		}

		public virtual void SetDisplayedUnitCost(int scale, int categoryIndex, double newCost)
		{
		}

		/// <summary>
		/// Base employments never have unique pay rules.
		/// </summary>
		public virtual bool HasUniquePayRules
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Per-instance switch that, together with the factory-wide mIgnoreUpdateDefaultSetup flag,
		/// suppresses delta recomputation.
		/// </summary>
		internal bool IgnoreUpdateDefaultSetup
		{
			get;
			set;
		}

		/// <summary>
		/// Recomputes delta state only when neither the factory flag nor this row's flag is set;
		/// otherwise the call does nothing.
		/// </summary>
		public void UpdateIsDelta()
		{
			if (!((EmploymentFactory)mFactory).mIgnoreUpdateDefaultSetup && !IgnoreUpdateDefaultSetup)
				UpdateIsDeltaInternal();
		}

		/// <summary>
		/// Full recomputation, as opposed to rebuilding only the delta text.
		/// </summary>
		protected void UpdateIsDeltaInternal()
		{
			UpdateIsDeltaInternal(false);
		}

		/// <summary>
		/// Empty in the base; when updateDeltaTextOnly is true it is called from UpdateIsDeltaText
		/// to rebuild just the text.
		/// </summary>
		protected virtual void UpdateIsDeltaInternal(bool updateDeltaTextOnly)
		{
		}

		/// <summary>
		/// Clone overwrite follows the owning cost item and is false when there is none.
		/// </summary>
		public override bool AllowCloneOverwrite
		{
			get { return CostItem != null && CostItem.AllowCloneOverwrite; }
		}

		/// <summary>
		/// After an overwrite clone, the resource utilization count is refreshed (a hook that is
		/// empty in the base).
		/// </summary>
		protected override void OnCloneOverwrite()
		{
			UpdateResourceUtilizationCount();
		}

		/// <summary>
		/// Finds the counterpart of this row in a target job. The parent cost item is taken
		/// directly, or from an Employment parent, then matched with a "like" cost item in the
		/// target. The row returned is the one whose DistributionSourceEmploymentUID equals this
		/// row's UID. Null results when overwrite is not allowed, no like cost item exists, or no
		/// row matches.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			Employment employment = null;
			if (AllowCloneOverwrite)
			{
				CostItem costItem = parent as CostItem;
				if (costItem == null && parent is Employment)
					costItem = ((Employment)parent).CostItem;
				CostItem likeCostItem = (CostItem)CostItem.GetLikeInstance(job, costItem);

				if (likeCostItem != null)
				{
					employment = likeCostItem.Employments.OfType<Employment>().FirstOrDefault(x => x.DistributionSourceEmploymentUID == UID);
				}
			}
			return employment;
		}

		/// <summary>
		/// The extra flags are not used at this level; the clone is parented through the
		/// CostItemUID column to the given cost item.
		/// </summary>
		public virtual Employment CloneTo(Job job, bool isMove, out bool cloned, CostItem costItem, bool keepTakeOffQuantity, bool adjustAssemblyQuantities)
		{
			return (Employment)CloneTo(job, isMove, out cloned, "CostItemUID", costItem);
		}

		// Overrides clone to catch GUIDs must set when allocation is being cloned
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			// The three link columns set below are marked IsCloneable = false, so the base clone
			// leaves them unset and they are stamped explicitly here.
			Employment newEmployment = (Employment)base.CloneTo(job, isMove, out cloned, parentColumnName, newParent);
			if (cloned)
			{
				// While the source cost item has a current allocation assignment, the copy records
				// this row as its distribution source, which makes it IsAllocationDistribution and
				// locks it.
				if (CostItem.CurrentAllocationAssignment != null)
					newEmployment.SetColumnValueDirect("DistributionSourceEmploymentUID", UID);
				if (CostItem.CurrentCostItemAssemblyEmployment != null) // No need to check this.IsCostItemAssemblyEmployment
				{
					// The copy is tied to the cost item's current assembly employment and
					// remembers this row as its source, so calculation links and PostDelete
					// cleanup can find it.
					newEmployment.SetColumnValueDirect("CostItemAssemblyEmploymentUID", CostItem.CurrentCostItemAssemblyEmployment.UID);
					newEmployment.SetColumnValueDirect("CostItemAssemblySourceEmploymentUID", UID);
				}
				// Update security for newly cloned employment record
				if (newParent is CostItem)
					newEmployment.CostItem?.UpdateSecurityFields();

				// Update utilization/fuel account if utilized (also handles allocations)
				if (newEmployment.AccountUID != Guid.Empty && !newEmployment.IsDisconnected) // In case the account don't exist in the disconnected job
					AccountFactory.GetFactory().GetAccount(newEmployment.JobAttachedTo, newEmployment.AccountUID).OnUtilizationUpdated(true, true);
			}
			return newEmployment;
		}

		/// <summary>
		/// Main relation to the owning cost item; the getter reads through the cached static column
		/// index.
		/// </summary>
		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsMainRelation = true)]
		public Guid CostItemUID
		{
			get
			{
				return GetColumnGuid(mCostItemUIDColumnIndex);
			}

			set
			{
				// Side effects run only when SetColumnValueDirect reports that the value was
				// written.
				if (SetColumnValueDirect("CostItemUID", ConvertGuid(value)))
				{
					// The cache must be cleared before the next line so that CostItem resolves the
					// new UID, not the old cost item.
					mCostItem = null;

					CostItem costItem = CostItem;
					if (costItem != null)
					{
						costItem.UpdateDisplayedAssemblyQuantity();
						costItem.UpdateDisplayedManAndEquipmentCount();

						UpdateResourceUtilizationCount();

						// Keeps CostItemAssemblyEmploymentUID in step with the new cost item,
						// empty unless that cost item is an assembly employment.
						if (!costItem.IsCostItemAssemblyEmployment)
							SetColumnValueDirect("CostItemAssemblyEmploymentUID", Guid.Empty);
						else
							SetColumnValueDirect("CostItemAssemblyEmploymentUID", costItem.CostItemAssemblyEmploymentUID);
						costItem.UpdateSecurityFields();
					}
				}
			}
		}

		/// <summary>
		/// Loads the cost item on first access and caches it. If the lookup returns null, nothing
		/// is cached and each access looks it up again.
		/// </summary>
		public CostItem CostItem
		{
			get
			{
				if (mCostItem == null)
					mCostItem = CostItemFactory.GetFactory().GetCostItem(mJob, CostItemUID);
				return mCostItem;
			}
		}

		/// <summary>
		/// Three paths: null clears the link, a cost item in the same job (or any job when
		/// checkSameJob is false) is linked directly, and a cost item in another job causes this
		/// row to be cloned into that job, linked there, and then deleted here. Both the previous
		/// and the resulting cost item are marked dirty afterwards.
		/// </summary>
		public void SetCostItem(CostItem costItem, bool checkSameJob)
		{
			CostItem oldCostItem = CostItem;
			if (costItem == null)
				CostItemUID = Guid.Empty;
			else if (!checkSameJob || costItem.JobAttachedTo == mJob)
				CostItemUID = costItem.UID;
			else
			{
				// Clone over the employment record onto the target job (create a transient placeholder cost item)
				// and then delete this employment record
				using (new BatchHelper(costItem.JobAttachedTo, mFactory))
				{
					((Employment)CloneTo(costItem.JobAttachedTo, false)).CostItemUID = costItem.UID;
				}
				// Deletion follows the clone, after the batch scope has closed.
				Delete();
			}
			if (oldCostItem != null)
				oldCostItem.SetCostsDirty();
			if (CostItem != null)
				CostItem.SetCostsDirty();
		}

		/// <summary>
		/// Owning employment row; a change re-runs delta and unit-cost refresh on both the old and
		/// new parent when they are AssemblyEmployment rows.
		/// </summary>
		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.EmploymentFactory", IsOwner = true)]
		public Guid ParentUID
		{
			get
			{
				return GetColumnGuid("ParentUID");
			}

			set
			{
				// The old parent must be captured before the column changes, because Parent
				// afterwards resolves to the new one.
				var oldParent = Parent as AssemblyEmployment;
				if (SetColumnValueDirect("ParentUID", ConvertGuid(value)))
				{
					var newParent = Parent as AssemblyEmployment;
					if (oldParent != null)
					{
						oldParent.UpdateIsDelta();
						oldParent.RefreshUnitCost();
					}

					if (newParent != null)
					{
						newParent.UpdateIsDelta();
						newParent.RefreshUnitCost();
					}
				}
			}
		}

		// What the Distribution is targeted at (used when copying distinctions)
		[DatabaseColumn("DistributionSourceEmploymentUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.EmploymentFactory", IsOwner = true, IsCloneable = false)]
		public Guid DistributionSourceEmploymentUID
		{
			get
			{
				return GetColumnGuid("DistributionSourceEmploymentUID");
			}

			set
			{
				SetColumnValueDirect("DistributionSourceEmploymentUID", value);
			}
		}

		/// <summary>
		/// Derived purely from DistributionSourceEmploymentUID, so it has no storage of its own.
		/// </summary>
		public bool IsAllocationDistribution
		{
			get { return !Guid.Empty.Equals(DistributionSourceEmploymentUID); }
		}

		/// <summary>
		/// Set from the cost item in the CostItemUID setter and in CloneTo; any non-empty value
		/// makes the row an assembly employment.
		/// </summary>
		[DatabaseColumn("CostItemAssemblyEmploymentUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.EmploymentFactory", IsOwner = true, IsCloneable = false)]
		public Guid CostItemAssemblyEmploymentUID
		{
			get
			{
				return GetColumnGuid("CostItemAssemblyEmploymentUID");
			}

			set
			{
				SetColumnValueDirect("CostItemAssemblyEmploymentUID", value);
			}
		}

		/// <summary>
		/// Drives the read-only lock, the delete restriction and the assembly display style.
		/// </summary>
		public bool IsCostItemAssemblyEmployment
		{
			get { return !Guid.Empty.Equals(CostItemAssemblyEmploymentUID); }
		}

		/// <summary>
		/// Resolves the assembly employment record from CostItemAssemblyEmploymentUID in this job.
		/// </summary>
		public Parametric.CostItemAssemblyEmployment GetCostItemAssemblyEmployment()
			=> Parametric.CostItemAssemblyEmploymentFactory.GetFactory().GetCostItemAssemblyEmployment(mJob, CostItemAssemblyEmploymentUID);

		/// <summary>
		/// Resolves the row this one was cloned from; GetDisplayStyle uses it to inherit
		/// calculation-link styling.
		/// </summary>
		public Employment GetCostItemAssemblySourceEmployment() => EmploymentFactory.GetFactory().GetEmployment(mJob, CostItemAssemblySourceEmploymentUID);

		/// <summary>
		/// Cleared on every row that points at a component row when PostDelete runs for that row.
		/// </summary>
		[DatabaseColumn("CostItemAssemblySourceEmploymentUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.EmploymentFactory", IsOwner = true, IsCloneable = false)]
		public Guid CostItemAssemblySourceEmploymentUID
		{
			get
			{
				return GetColumnGuid("CostItemAssemblySourceEmploymentUID");
			}

			set
			{
				SetColumnValueDirect("CostItemAssemblySourceEmploymentUID", value);
			}
		}

		// True if the job created from a detached job and this cost item should be locked
		// down. Employments do not have locks on them, but their cost item does.
		public bool IsDisconnected
		{
			// A row without a cost item is treated as connected.
			get { return CostItem?.IsDisconnected ?? false; }
		}

		public override bool UseSnapshots
		{
			get { return true; }
		}

		// Order to sort Employments so that employment at bottom is important when it is
		// created at the same time for a distribution target
		//
		// NOTE:  Optimized GetEmployments functions internally expect Employment.Compare
		// to sort by Cost Item, Parent, RowNumber
		public override int CompareTo(object obj)
		{
			int result = -1;
			Employment employment = obj as Employment;

			if (employment != null)
			{
				if (employment.CostItemUID.Equals(CostItemUID) && employment.ParentUID.Equals(ParentUID))
				{
					result = IsDependentEmployment.CompareTo(employment.IsDependentEmployment);
					if (result == 0)
					{
						result = RowNumber.CompareTo(employment.RowNumber);
					}
				}
				else
				{
					result = CostItemUID.CompareTo(employment.CostItemUID);
					if (result == 0)
						result = ParentUID.CompareTo(employment.ParentUID);
				}
			}

			return result;
		}

		#region IEmployment Members

		/// <summary>
		/// One scale unless overridden; GetNumberOfScales exposes this value.
		/// </summary>
		protected internal virtual int NumberOfScales
		{
			get { return 1; }
		}

		/// <summary>
		/// Base cost and contribution members return zero or leave the arrays untouched; derived
		/// types supply real costs.
		/// </summary>
		public virtual double GetEmployedCost(int costCategoryIndex)
		{
			return 0;
		}

		public virtual double GetUnitCost(int costCategoryIndex)
		{
			return 0;
		}

		public virtual void GetCostContribution(double[] costs, bool updateTotalCost, bool useBillingRates, int[] resourceTypesToExclude)
		{
		}

		public virtual void GetCostContribution(double[] costs, double factor)
		{
		}

		/// <summary>
		/// Base employments have no direct resource, and the setter discards its value.
		/// </summary>
		public virtual ResourceServices.Resource Resource
		{
			get { return null; }
			set { }
		}

		[DatabaseColumn("ResourceType", SqlDbType.NVarChar, 50)]
		public string ResourceType
		{
			get
			{
				return GetColumnString("ResourceType");
			}
			set
			{
				SetColumnValueDirect("ResourceType", value);
			}
		}

		/// <summary>
		/// Computed display column, not stored; empty in the base.
		/// </summary>
		[DatabaseColumn("ResourceTypeString", SqlDbType.NVarChar, 60, IsDatabaseColumn = false,
			IsReadOnly = true, HumanReadableIndex = 2.0f)]
		public virtual string ResourceTypeString
		{
			get
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Both setter paths go through SetResourceUID so that derived types can react; here the
		/// force and overwrite flags are ignored.
		/// </summary>
		[DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, PickRegisterImageName = "Resources.svg",
			FactoryName = "TalvoNix.ResourceServices.ResourceFactory", HumanReadableIndex = 1.0f,
			IsPickSettingColumnValue = true, EnablingProperty = "IsResourceUIDEnabled", OverrideFixed = false)]
		public Guid ResourceUID
		{
			get
			{
				return GetColumnGuid("ResourceUID");
			}

			set
			{
				SetResourceUID(value, false);
			}
		}

		/// <summary>
		/// The resource picker is disabled unless a derived type enables it.
		/// </summary>
		public virtual bool IsResourceUIDEnabled => false;

		protected internal virtual void SetResourceUID(Guid newValue, bool force)
		{
			SetColumnValueDirect("ResourceUID", newValue);
		}

		protected internal virtual void SetResourceUID(Guid newValue, bool force, bool overwrite)
		{
			SetColumnValueDirect("ResourceUID", newValue);
		}

		[DatabaseColumn("ResourceTypeUID", SqlDbType.Int, 4)]
		public int ResourceTypeUID
		{
			get
			{
				return GetColumnInt("ResourceTypeUID");
			}

			set
			{
				SetColumnValueDirect("ResourceTypeUID", value);
			}
		}

		/// <summary>
		/// Read-only delta flag stored as a column; the details of which fields are delta live in
		/// the sets above.
		/// </summary>
		[DatabaseColumn("IsDelta", SqlDbType.Bit, 1, IsDelta = true, IsReadOnly = true, HumanReadableIndex = 99.0f, IsDisplayedInLookUpEdit = false)]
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
		/// Builds the text once. The field is set to empty before the internal call, so a
		/// re-entrant call sees a non-null value and stops, and later calls return the stored text.
		/// </summary>
		internal void UpdateIsDeltaText()
		{
			if (mIsDeltaText == null)
			{
				mIsDeltaText = String.Empty;
				UpdateIsDeltaInternal(true);
			}
		}

		/// <summary>
		/// Records only fields that are delta; a false flag leaves the set unchanged and removes
		/// nothing.
		/// </summary>
		protected void AddIsDelta(string fieldName, bool fieldIsDelta)
		{
			if (fieldIsDelta)
				mDeltaFields.Add(fieldName);
		}

		public override string GetIsDeltaText()
		{
			return mIsDeltaText;
		}

		/// <summary>
		/// A null set, or a field that was never added, gives false.
		/// </summary>
		public override bool GetFieldIsDelta(string fieldName)
		{
			return mDeltaFields != null && mDeltaFields.Contains(fieldName);
		}

		/// <summary>
		/// Scale is 1-based. Example: scale 2 checks mDeltaCostsByScale[1] for the category index,
		/// and a null array gives false.
		/// </summary>
		public bool GetCostCategoryIsDelta(int scale, int index)
		{
			return
				mDeltaCostsByScale != null &&
				scale <= mDeltaCostsByScale.Length &&
				mDeltaCostsByScale[scale - 1].Contains(index);
		}

		/// <summary>
		/// Same 1-based lookup as GetCostCategoryIsDelta, over billing drivers.
		/// </summary>
		public bool GetBillingRateFieldIsDelta(int scale, BillingInfoDrivers driver)
		{
			return
				mDeltaBillingFieldsByScale != null &&
				scale <= mDeltaBillingFieldsByScale.Length &&
				mDeltaBillingFieldsByScale[scale - 1].Contains(driver);
		}

		/// <summary>
		/// Returns a new list each call, so callers may change it without touching the internal
		/// set.
		/// </summary>
		public List<string> GetDeltaFields()
		{
			if (mDeltaFields != null)
				return new List<string>(mDeltaFields);
			else
				return new List<string>();  // Empty
		}

		#endregion

		#region Employment Members

		/// <summary>
		/// Display field; writes go through SetRowNumber, which renumbers siblings.
		/// </summary>
		[DatabaseColumn("RowNumber", SqlDbType.Int, 4, IsDisplayField = true, HumanReadableIndex = 0.0f)]
		public int RowNumber
		{
			get
			{
				return GetColumnInt("RowNumber");
			}

			set
			{
				SetRowNumber(value);
			}
		}

		/// <summary>
		/// Code is not a database column in Employments. Displayed Code is the same as resource assembly row.
		/// </summary>
		[DatabaseColumn("Code", SqlDbType.NVarChar, 30,
			IsPlaceholder = true, IsReadOnly = true, IsExcelLinkingAllowed = false)]
		public virtual string Code
		{
			get
			{
				// Always null here; the setter only stores the value so column synchronization has
				// something to write.
				return null;
			}

			set
			{
				SetColumnValueDirect("Code", value);	// to pass column synchronization
			}
		}

		/// <summary>
		/// Free text that ToString shows after the resource name.
		/// </summary>
		[DatabaseColumn("Description", SqlDbType.NVarChar, 1000, HumanReadableIndex = 2.0f, UseMemoEditor = false, OverrideFixed = false)]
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
		/// Percent, not fraction: 5 means five percent in the QuantityLessWaste setter.
		/// </summary>
		[DatabaseColumn("WastePercent", SqlDbType.Float, 8, HumanReadableIndex = 2.9f,
		   DecimalPrecision = DecimalPrecision.Three, EnablingProperty = "IsWasteEnabled")]
		public virtual double WastePercent
		{
			get
			{
				return GetColumnDouble("WastePercent");
			}

			set
			{
				SetColumnValueDirect("WastePercent", value);
			}
		}

		[DatabaseColumn("ProductivityFactor", SqlDbType.Float, 8, HumanReadableIndex = 4.1f,
		   DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "IsProductivityFactorEnabled")]
		public virtual double ProductivityFactor
		{
			get
			{
				return GetColumnDouble("ProductivityFactor");
			}

			set
			{
				SetColumnValueDirect("ProductivityFactor", value);
			}
		}

		[DatabaseColumn("QuantityLessWaste", SqlDbType.Float, 8, HumanReadableIndex = 2.8f,
			DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "IsWasteEnabled")]
		[ViewDependentColumn("QuantityLessWaste", ViewDependency.UnitOfMeasure)]
		public virtual Quantity QuantityLessWaste
		{
			get { return GetColumnQuantity("QuantityLessWaste"); }
			// Before imports the Quantity is set to the Resource Assembly quantity. Opening the Parametric Employment UI is a legacy (7.1) action
			// that calculates the Trunk Quantity of the Resource Assembly and sets it as the CIA component Quantity less waste (with the waste factor applied).
			// With this change, upon opening the PE UI that set value is properly converted from displayed unit to plain object storage value
			// (the internal quantity object value), not just the double value as before.
			set { Quantity = value * (1 + WastePercent / 100); }
		}

		[DatabaseColumn("Quantity", SqlDbType.Float, 8, HumanReadableIndex = 3.0f, DecimalPrecision = DecimalPrecision.Two)]
		[ViewDependentColumn("Quantity", ViewDependency.UnitOfMeasure)]
		public virtual Quantity Quantity
		{
			get
			{
				return GetColumnQuantity("Quantity");
			}

			set
			{
				// When the quantity changes, the cost item's man and equipment count is refreshed
				// and the account is told to update utilization with the second flag false, unlike
				// the (true, true) calls used elsewhere.
				if (SetColumnValueDirect("Quantity", value))
				{
					CostItem.UpdateDisplayedManAndEquipmentCount();
					if (AccountUID != Guid.Empty)
						AccountFactory.GetFactory().GetAccount(mJob, AccountUID).OnUtilizationUpdated(true, false);
				}
			}
		}

		/// <summary>
		/// Stored ratio; a stored value of 0 means no ratio.
		/// </summary>
		[DatabaseColumn("SavedQuantityRatio", SqlDbType.Float, 8)]
		[ViewDependentColumn("SavedQuantityRatio", ViewDependency.UnitOfMeasure)]
		public Quantity SavedQuantityRatio
		{
			get
			{
				return GetColumnQuantity("SavedQuantityRatio");
			}

			set
			{
				SetColumnValueDirect("SavedQuantityRatio", value);
			}
		}

		/// <summary>
		/// Compares the stored (internal) value, so unit conversion does not affect the test.
		/// </summary>
		internal bool HasSavedQuantityRatio
		{
			get
			{
				return !(SavedQuantityRatio.StoredValue == 0);
			}
		}

		/// <summary>
		/// Requires both a saved ratio and a non-zero quantity less waste.
		/// </summary>
		internal bool IsUsingSavedQuantityRatio
		{
			get
			{
				return HasSavedQuantityRatio && !(QuantityLessWaste.StoredValue == 0);
			}
		}

		/// <summary>
		/// Read-only for users; a change notifies OnSubjectUtilizationChanged without force.
		/// </summary>
		[DatabaseColumn("SubjectUtilization", SqlDbType.Float, 8, HumanReadableIndex = 3.1f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		[ViewDependentColumn("SubjectUtilization", ViewDependency.UnitOfMeasure)]
		public Quantity SubjectUtilization
		{
			get { return GetColumnQuantity("SubjectUtilization"); }
			set
			{
				if (SetColumnValueDirect("SubjectUtilization", value))
					OnSubjectUtilizationChanged(false);
			}
		}

		/// <summary>
		/// Plain double, not a unit-aware Quantity; a change triggers the same utilization hook as
		/// SubjectUtilization.
		/// </summary>
		[DatabaseColumn("AddOnQuantity", SqlDbType.Float, 8, HumanReadableIndex = 3.2f)]
		public double AddOnQuantity
		{
			get { return GetColumnDouble("AddOnQuantity"); }
			set
			{
				if (SetColumnValueDirect("AddOnQuantity", value))
					OnSubjectUtilizationChanged(false);
			}
		}

		/// <summary>
		/// Empty in the base; derived types recompute on utilization changes.
		/// </summary>
		public virtual void OnSubjectUtilizationChanged(bool force)
		{
		}

		/// <summary>
		/// True if this employment is a man or an equipment (i.e. not material).
		/// </summary>
		public bool IsManOrEquipmentCountContributor
		{
			get
			{
				// False for base rows, because both contributor flags below are false unless
				// overridden.
				return IsManCountContributor || IsEquipmentCountContributor;
			}
		}

		/// <summary>
		/// True if this employment is a man (rather than equipment).
		/// </summary>
		public virtual bool IsManCountContributor
		{
			get { return false; }
		}

		/// <summary>
		/// True if this employment is equipment (rather than a man).
		/// </summary>
		public virtual bool IsEquipmentCountContributor
		{
			get { return false; }
		}

		/// <summary>
		/// Reads through the factory's cached unit-of-measure column index; null is not allowed.
		/// </summary>
		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 4.0f,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsNullAllowed = false,
			EnablingProperty = "IsUnitOfMeasureUIDEnabled", IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get
			{
				return GetColumnGuid(mFactory.mUnitOfMeasureColumnIndex);
			}
			set
			{
				SetColumnValueDirect("UnitOfMeasureUID", ConvertGuid(value));
			}
		}

		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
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

		[DatabaseColumn("ActualWorkHours", SqlDbType.Float, 8, HumanReadableIndex = 5.0f,
			IsReadOnly = false, DecimalPrecision = DecimalPrecision.Zero)]
		public virtual double ActualWorkHours
		{
			get
			{
				return GetColumnDouble("ActualWorkHours");
			}

			set
			{
				SetColumnValueDirect("ActualWorkHours", value);
			}
		}

		[DatabaseColumn("ActualPayHours", SqlDbType.Float, 8, HumanReadableIndex = 6.0f,
			IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero)]
		public virtual double ActualPayHours
		{
			get
			{
				return GetColumnDouble("ActualPayHours");
			}

			set
			{
				SetColumnValueDirect("ActualPayHours", value);
			}
		}

		/// <summary>
		/// Setting the unit cost also asks the parent assembly, if any, to refresh its own unit
		/// cost.
		/// </summary>
		[DatabaseColumn("UnitCost", SqlDbType.Float, 8, HumanReadableIndex = 7.0f, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("UnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity UnitCost
		{
			get { return GetColumnUnitQuantity("UnitCost"); }
			set
			{
				SetColumnValueDirect("UnitCost", value);
				(Parent as AssemblyEmployment)?.RefreshUnitCost();
			}
		}

		/// <summary>
		/// DBE costs are marked dirty only when the total actually changed and the cost item is
		/// awarded.
		/// </summary>
		[DatabaseColumn("TotalCost", SqlDbType.Float, 8, HumanReadableIndex = 8.0f, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("TotalCost", ViewDependency.Currency)]
		public virtual double TotalCost
		{
			get { return GetColumnDouble("TotalCost"); }
			set
			{
				if (SetColumnValueDirect("TotalCost", value) && CostItem != null && CostItem.IsAwarded)
					SetDBECostsDirty();
			}
		}

		[DatabaseColumn("UnitCostBilling", SqlDbType.Float, 8, HumanReadableIndex = 200.1f, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("UnitCostBilling", ViewDependency.UnitOfMeasure | ViewDependency.Currency,
			IsUnitValue = true)]
		public virtual UnitQuantity UnitCostBilling
		{
			// Like UnitCost, a billing unit-cost change triggers the parent assembly's refresh.
			get { return GetColumnUnitQuantity("UnitCostBilling"); }
			set
			{
				SetColumnValueDirect("UnitCostBilling", value);
				(Parent as AssemblyEmployment)?.RefreshUnitCost();
			}
		}

		[DatabaseColumn("TotalCostBilling", SqlDbType.Float, 8, HumanReadableIndex = 200.2f, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("TotalCostBilling", ViewDependency.Currency)]
		public virtual double TotalCostBilling
		{
			get { return GetColumnDouble("TotalCostBilling"); }
			set { SetColumnValueDirect("TotalCostBilling", value); }
		}

		/// <summary>
		/// A currency change recomputes delta state before marking costs dirty.
		/// </summary>
		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 8.5f,
			FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsNullAllowed = false,
			EnablingProperty = "IsCurrencyUIDEnabled", IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get { return GetColumnGuid("CurrencyUID"); }
			set
			{
				if (SetColumnValueDirect("CurrencyUID", value))
				{
					UpdateIsDelta();
					SetCostsDirty();
				}
			}
		}

		/// <summary>
		/// After the base converts the values, the cost item is marked dirty because its totals
		/// depend on them.
		/// </summary>
		protected override void ConvertCurrencyDependentColumnValues(BusinessObject currencyProvider, double factor)
		{
			base.ConvertCurrencyDependentColumnValues(currencyProvider, factor);

			SetCostsDirty();
		}

		/// <summary>
		/// Changing any of the three user tags recomputes delta state; the five UserDefined text
		/// fields below do not.
		/// </summary>
		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.0f,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag1UID
		{
			get
			{
				return GetColumnGuid("UserTag1UID");
			}

			set
			{
				if (SetColumnValueDirect("UserTag1UID", ConvertGuid(value)))
					UpdateIsDelta();
			}
		}

		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10.0f,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag2UID
		{
			get
			{
				return GetColumnGuid("UserTag2UID");
			}

			set
			{
				if (SetColumnValueDirect("UserTag2UID", ConvertGuid(value)))
					UpdateIsDelta();
			}
		}

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 11.0f,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag3UID
		{
			get
			{
				return GetColumnGuid("UserTag3UID");
			}

			set
			{
				if (SetColumnValueDirect("UserTag3UID", ConvertGuid(value)))
					UpdateIsDelta();
			}
		}

		[DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 11.1f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string UserDefined1
		{
			get
			{
				return GetColumnString("UserDefined1");
			}

			set
			{
				SetColumnValueDirect("UserDefined1", value);
			}
		}

		[DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 11.2f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string UserDefined2
		{
			get
			{
				return GetColumnString("UserDefined2");
			}

			set
			{
				SetColumnValueDirect("UserDefined2", value);
			}
		}

		[DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 11.3f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string UserDefined3
		{
			get
			{
				return GetColumnString("UserDefined3");
			}

			set
			{
				SetColumnValueDirect("UserDefined3", value);
			}
		}

		[DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 11.4f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string UserDefined4
		{
			get
			{
				return GetColumnString("UserDefined4");
			}

			set
			{
				SetColumnValueDirect("UserDefined4", value);
			}
		}

		[DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 11.5f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string UserDefined5
		{
			get
			{
				return GetColumnString("UserDefined5");
			}

			set
			{
				SetColumnValueDirect("UserDefined5", value);
			}
		}

		/// <summary>
		/// A change of cost curve both dirties costs and recomputes delta state.
		/// </summary>
		[DatabaseColumn("CostCurveUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12.0f,
			FactoryName = "TalvoNix.ResourceServices.CostCurveFactory", IsNullAllowed = false)]
		public Guid CostCurveUID
		{
			get
			{
				return GetColumnGuid("CostCurveUID");
			}

			set
			{
				if (SetColumnValueDirect("CostCurveUID", ConvertGuid(value)))
				{
					SetCostsDirty();
					UpdateIsDelta();
				}
			}
		}

		/// <summary>
		/// Override may be used by derived class.
		/// </summary>
		[DatabaseColumn("WorkersCompOverrideUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12.5f,
			IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.WorkersCompOverrideFactory")]
		public virtual Guid WorkersCompOverrideUID
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Resource for this Resource Employment is located in this geographic area.  Not valid or applicable for Cost Item Assembly Employments.
		/// </summary>
		[DatabaseColumn("GeographicAreaUID", SqlDbType.UniqueIdentifier, 16,
			HumanReadableIndex = 12.51f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.GeographicAreaFactory")]
		public virtual Guid GeographicAreaUID
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Resource for this Resource Employment is located in this wage zone.  Not valid or applicable for Cost Item Assembly Employments.
		/// </summary>
		[DatabaseColumn("WageZoneUID", SqlDbType.UniqueIdentifier, 16,
			HumanReadableIndex = 12.514f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.WageZoneFactory")]
		public virtual Guid WageZoneUID
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Resource for this Resource Employment is located in this resource category.  Not valid or applicable for Cost Item Assembly Employments.
		/// </summary>
		[DatabaseColumn("OrganizationalCategoryUID", SqlDbType.UniqueIdentifier, 16,
			HumanReadableIndex = 12.512f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.OrganizationalCategoryFactory")]
		public virtual Guid OrganizationalCategoryUID
		{
			get { return Guid.Empty; }
		}

		// Derived classes may implement/override, always empty for Maintenanace Labor, Cost Item Assembly Employment
		// and Flat Rate Employment.
		[DatabaseColumn("ResourceFileUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12.516f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.ResourceFileFactory")]
		public virtual Guid ResourceFileUID
		{
			get { return Guid.Empty; }
		}

		[DatabaseColumn("ResourceAccountUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory")]
		public virtual Guid ResourceAccountUID
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Employment may be given a unique Workers' Comp Rate (a value overriding the
		/// rate given in some setups).  Derived classes may implement/override.
		/// </summary>
		[DatabaseColumn("WorkersCompRate", SqlDbType.Float, 8, HumanReadableIndex = 12.52f, IsDatabaseColumn = false, IsReadOnly = true)]
		public virtual double WorkersCompRate
		{
			get { return 0; }
		}

		/// <summary>
		/// Empty refresh hooks for derived types.
		/// </summary>
		protected internal virtual void RefreshWorkersCompValues()
		{
		}

		protected internal virtual void RefreshWastePercentValues()
		{
		}

		protected internal virtual void RefreshProductivityFactorValues()
		{
		}

		/// <summary>
		/// True if this Employment is dependent on Workers' Comp Rate calculation.  Only valid
		/// if Job is using Workers' Comp Rate calculation method.
		/// </summary>
		[DatabaseColumn("UsesWorkersCompRate", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual bool UsesWorkersCompRate
		{
			get { return false; }
		}

		/// <summary>
		/// True if this employment or one of its child resource assemblies has
		/// its resource labeled as a Custom Cost (actually via a cost category
		/// derived from an instance of the CustomCost class).
		/// </summary>
		[DatabaseColumn("HasCustomCost", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual bool HasCustomCost
		{
			get { return false; }
		}

		/// <summary>
		/// True if this row's quantity/unit fields can be edited and if the cost item is visible.
		/// True for non-assembly, non-extra, leaf cost items.
		/// </summary>
		[DatabaseColumn("IsActiveCostSource", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool IsActiveCostSource
		{
			get
			{
				// Read once into a local so the cached lookup runs only once for the whole
				// condition.
				CostItem costItem = CostItem;
				return costItem != null && costItem.IsLeaf && costItem.CostSource != null && costItem.CostSource.IsDetail;
			}
		}

		/// <summary>
		/// True if this employment's resource has been awarded
		/// </summary>
		[DatabaseColumn("ResourceIsAwarded", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual bool ResourceIsAwarded
		{
			get { return false; }
		}

		/// <summary>
		/// Quantity for this Employment as it is actually employed.
		/// </summary>
		[DatabaseColumn("EmployedQuantity", SqlDbType.Float, 8, IsReadOnly = true,
		IsDatabaseColumn = false)]
		[ViewDependentColumn("EmployedQuantity", ViewDependency.UnitOfMeasure)]
		public virtual Quantity EmployedQuantity
		{
			// Always asks for pay-hour based quantity; the base ignores the flag and returns
			// Quantity.
			get { return GetEmployedQuantity(true); }
		}

		protected internal virtual Quantity GetEmployedQuantity(bool usePayHours)
		{
			return Quantity;
		}

		[DatabaseColumn("UnitOfMeasureFactor", SqlDbType.Float, 8,
		   IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual double UnitOfMeasureFactor
		{
			// Zero when no unit of measure is resolved.
			get
			{
				// Ambiguous in this object, will be used for the actual/displayed unit
				UnitOfMeasure unitOfMeasure = UnitOfMeasure;
				if (unitOfMeasure != null)
					return unitOfMeasure.Factor;
				else
					return 0;
			}
		}

		[DatabaseColumn("CostDriverUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 13.0f,
			IsNullAllowed = false, FactoryName = "TalvoNix.ResourceServices.CostDriverFactory", EnablingProperty = "IsCostDriverUIDEnabled")]
		public virtual Guid CostDriverUID
		{
			get
			{
				return GetColumnGuid("CostDriverUID");
			}

			set
			{
				SetColumnValueDirect("CostDriverUID", ConvertGuid(value));
			}
		}

		/// <summary>
		/// A null unit counts as enabled, because null != true; only a lump-sum unit disables the
		/// driver.
		/// </summary>
		public bool IsCostDriverUIDEnabled
		{
			get { return UnitOfMeasure?.IsLumpSum != true; }
		}

		[DatabaseColumn("QuantityRollUpUID", SqlDbType.UniqueIdentifier, 16,
			 FactoryName = "TalvoNix.DataFoundationServices.QuantityRollUpFactory", HumanReadableIndex = 13.1f,
			 PickRegisterImageName = "Rollup.svg", IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false, EnablingProperty = "CanHaveRollUp")]
		public Guid QuantityRollUpUID
		{
			// Reads through the static cached column index.
			get { return GetColumnGuid(mQuantityRollUpUIDColumnIndex); }
			set
			{
				// Setting a roll-up also narrows the choice filters for cost driver and unit of
				// measure.
				if (SetColumnValueDirect("QuantityRollUpUID", ConvertGuid(value)))
				{
					UpdateIsDelta();
					SetCostsDirty();
				}
			}
		}

		[DatabaseColumn("QuantityRollUpDescription", SqlDbType.NVarChar, 300, HumanReadableIndex = 13.11f, IsReadOnly = true,
			IsDatabaseColumn = false, UseMemoEditor = false, IsDisplayedInLookUpEdit = false)]
		public string QuantityRollUpDescription
		{
			get => QuantityRollUp?.Description;
		}

		/// <summary>
		/// Looked up on each access; not cached.
		/// </summary>
		public QuantityRollUp QuantityRollUp => QuantityRollUpFactory.GetFactory().GetQuantityRollUp(mJob, QuantityRollUpUID);

		/// <summary>
		/// Only plain resource employments qualify: not maintenance labor, not hourly, not an hour
		/// unit and not a duration driver, which matches the filters applied once a roll-up is set.
		/// </summary>
		public bool CanHaveRollUp => this is ResourceEmployment && !(this is MaintenanceLaborResourceEmployment) && !IsHourly && !UnitOfMeasure.IsHour
			&& !CostDriver.IsDuration;

		protected internal virtual void UpdateFuelAccountFields()
		{
		}

		/// <summary>
		/// Fuel members are placeholders in the base: getters return empty or zero and setters
		/// discard their input.
		/// </summary>
		[DatabaseColumn("FuelCostUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true,
			HumanReadableIndex = 14.1f, FactoryName = "TalvoNix.ResourceServices.FuelCostFactory")]
		public virtual Guid FuelCostUID
		{
			get { return Guid.Empty; }
			set { }
		}

		[DatabaseColumn("FuelAccountUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true,
			HumanReadableIndex = 14.2f, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", PickRegisterImageName = "FoundationSetupData.svg",
			IsPickSettingColumnValue = true)]
		public virtual Guid FuelAccountUID
		{
			get { return Guid.Empty; }
			set { }
		}

		[DatabaseColumn("FuelAccountDescription", SqlDbType.NVarChar, 300, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 14.3f)]
		public virtual string FuelAccountDescription
		{
			get { return null; }
			set { }
		}

		[DatabaseColumn("FuelTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true,
			HumanReadableIndex = 14.4f, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("FuelTotalCost", ViewDependency.Currency)]
		public virtual double FuelTotalCost
		{
			get { return 0; }
			set { }
		}

		public virtual bool HasFuelCost
		{
			get { return false; }
		}

		/// <summary>
		/// Derived classes overidde to return the appropriate cost.
		/// </summary>
		public virtual double GetEmployedFuelCost(int categoryIndex)
		{
			return 0;
		}

		/// <summary>
		/// Returns the employed non-fuel cost for the specified category.
		/// </summary>
		public double GetEmployedNonFuelCost(int categoryIndex)
		{
			return
				GetEmployedCost(categoryIndex) -
				GetEmployedFuelCost(categoryIndex);
		}

		/// <summary>
		/// Returns the employed costs.
		/// </summary>
		public double[] GetEmployedCosts()
		{
			// A fixed array of 103 slots, filled by GetCostContribution without updating the
			// total, without billing rates and with no resource types excluded.
			double[] values = new double[103];
			GetCostContribution(values, false, false, null);
			return values;
		}

		/// <summary>
		/// Derived classes overidde to return the appropriate costs.
		/// </summary>
		public virtual double[] GetEmployedFuelCosts()
		{
			return new double[103];
		}

		/// <summary>
		/// Returns the employeed non-fuel costs.
		/// </summary>
		public double[] GetEmployedNonFuelCosts()
		{
			// Fuel is subtracted slot by slot only when HasFuelCost is true and slot 0 of the fuel
			// array is non-zero. Example: costs {50, 20, ...} and fuel {10, 4, ...} give {40, 16,
			// ...}; fuel {0, 4, ...} leaves costs unchanged.
			double[] values = GetEmployedCosts();
			if (HasFuelCost)
			{
				double[] fuelValues = GetEmployedFuelCosts();
				if (fuelValues[0] != 0)
				{
					for (int index = 0; index < fuelValues.Length; index++)
						values[index] -= fuelValues[index];
				}
			}
			return values;
		}

		/// <summary>
		/// The fuel quantity used by this employment.  Derived classes OVERRIDE if
		/// responsible for fuel or have a fuel quantity.
		/// </summary>
		public virtual Quantity GetEmployedFuelQuantity()
		{
			return Quantity.Zero;
		}

		/// <summary>
		/// Fallback chain: fuel account, then the row's account, then the cost item's default
		/// account.
		/// </summary>
		public Guid GetFuelAccountUID()
		{
			Guid accountUID = FuelAccountUID;
			if (accountUID != Guid.Empty)
				return accountUID;

			return GetUtilizationAccountUID();
		}

		/// <summary>
		/// Dereferences CostItem when no account is set on the row, so it depends on the cost item
		/// being resolvable.
		/// </summary>
		public virtual Guid GetUtilizationAccountUID()
		{
			Guid accountUID = AccountUID;
			if (accountUID != Guid.Empty)
				return accountUID;

			return CostItem.DefaultAccountUID;
		}

		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 14.0f,
			FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", PickRegisterImageName = "FoundationSetupData.svg",
			IsPickSettingColumnValue = true)]
		public Guid AccountUID
		{
			get
			{
				return GetColumnGuid("AccountUID");
			}

			set
			{
				// The old value is captured before writing so both accounts can be notified.
				Guid oldAccountUID = AccountUID;
				SetColumnValueDirect("AccountUID", ConvertGuid(value));
				Guid newAccountUID = AccountUID;

				// Do updates before new values might trigger a PreCloneExtend......
				if (oldAccountUID != Guid.Empty)
					AccountFactory.GetFactory().GetAccount(mJob, oldAccountUID).OnUtilizationUpdated(true, true);
				if (newAccountUID != Guid.Empty)
					AccountFactory.GetFactory().GetAccount(mJob, newAccountUID).OnUtilizationUpdated(true, true);

				if (oldAccountUID != newAccountUID)
					UpdateIsDelta();
			}
		}

		[DatabaseColumn("AccountDescription", SqlDbType.NVarChar, 300, HumanReadableIndex = 14.1f, IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual string AccountDescription
		{
			get
			{
				// Null when the account cannot be found.
				return AccountFactory.GetFactory().GetAccount(mJob, AccountUID)?.Description;
			}
		}

		[DatabaseColumn("ResourceAssemblyUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.ResourceServices.ResourceAssemblyFactory", HumanReadableIndex = 1.5f, PickRegisterImageName = "ResourceAssemblies.svg", OverrideFixed = false,
			IsPickSettingColumnValue = true)]
		public Guid ResourceAssemblyUID
		{
			get
			{
				return GetColumnGuid("ResourceAssemblyUID");
			}

			set
			{
				SetResourceAssemblyUID(value);
			}
		}

		/// <summary>
		/// Derived types may override to react to a new assembly.
		/// </summary>
		protected virtual void SetResourceAssemblyUID(Guid uid)
		{
			SetColumnValueDirect("ResourceAssemblyUID", uid);
		}

		[DatabaseColumn("ResourceAssemblyRow", SqlDbType.Int, 8, HumanReadableIndex = 21.0f,
			IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual int ResourceAssemblyRow
		{
			get
			{
				// The parent assembly's row number, or 0 when the parent is not an
				// AssemblyEmployment.
				return (Parent as AssemblyEmployment)?.RowNumber ?? 0;
			}
		}

		/// <summary>
		/// Null when no assembly UID is set; otherwise looked up on each access.
		/// </summary>
		public virtual ResourceServices.ResourceAssembly ResourceAssembly
		{
			get
			{
				if (ResourceAssemblyUID == Guid.Empty)
					return null;
				else
					return ResourceAssemblyFactory.GetFactory().GetResourceAssembly(mJob, ResourceAssemblyUID);
			}
		}

		[DatabaseColumn("ResourceAssemblyString", SqlDbType.NVarChar, 60, IsDatabaseColumn = false, IsReadOnly = true)]
		public virtual string ResourceAssemblyString
		{
			get
			{
				if (ResourceAssemblyUID == Guid.Empty)
					return null;
				else
					return ResourceAssemblyFactory.GetFactory().GetResourceAssembly(mJob, ResourceAssemblyUID).Code;
			}
		}

		/// <summary>
		/// The base reports a fixed 100 / 0 / 0 split across the three scales, and each setter
		/// stores the fixed value whatever it is given.
		/// </summary>
		[DatabaseColumn("Scale1Composite", SqlDbType.Float, 8, HumanReadableIndex = 16.0f,
			DecimalPrecision = DecimalPrecision.Three, FieldFormat = FieldFormat.Percent, EnablingProperty = "IsScale1CompositeEnabled")]
		public virtual double Scale1Composite
		{
			get
			{
				return 100;
			}

			set
			{
				SetColumnValueDirect("Scale1Composite", 100);
			}
		}

		[DatabaseColumn("Scale2Composite", SqlDbType.Float, 8, HumanReadableIndex = 17.0f,
			DecimalPrecision = DecimalPrecision.Three, FieldFormat = FieldFormat.Percent, EnablingProperty = "IsScale2CompositeEnabled")]
		public virtual double Scale2Composite
		{
			get
			{
				return 0;
			}

			set
			{
				SetColumnValueDirect("Scale2Composite", 0);
			}
		}

		[DatabaseColumn("Scale3Composite", SqlDbType.Float, 8, HumanReadableIndex = 18.0f,
			DecimalPrecision = DecimalPrecision.Three, FieldFormat = FieldFormat.Percent, EnablingProperty = "IsScale3CompositeEnabled")]
		public virtual double Scale3Composite
		{
			get
			{
				return 0;
			}

			set
			{
				SetColumnValueDirect("Scale3Composite", 0);
			}
		}

		/// <summary>
		/// Editing is enabled only for man or equipment contributors, through the EnablingProperty.
		/// </summary>
		[DatabaseColumn("WorkHours", SqlDbType.Float, 8, HumanReadableIndex = 19.0f,
			DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "IsManOrEquipmentCountContributor")]
		public virtual double WorkHours
		{
			get
			{
				return GetColumnDouble("WorkHours");
			}

			set
			{
				SetColumnValueDirect("WorkHours", value);
			}
		}

		[DatabaseColumn("PayHours", SqlDbType.Float, 8, HumanReadableIndex = 20.0f,
			DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "IsManOrEquipmentCountContributor")]
		public virtual double PayHours
		{
			get
			{
				return GetColumnDouble("PayHours");
			}

			set
			{
				SetColumnValueDirect("PayHours", value);
			}
		}

		/// <summary>
		/// Resolved on each access; assigning null stores an empty UID.
		/// </summary>
		public CostDriver CostDriver
		{
			get { return CostDriverFactory.GetFactory().GetCostDriver(mJob, CostDriverUID); }
			set
			{
				if (value == null)
					CostDriverUID = Guid.Empty;
				else
					CostDriverUID = value.UID;
			}
		}

		/// <summary>
		/// Passes -1 as the driving scale to the virtual overload, which is empty in the base.
		/// </summary>
		protected internal void SetScaleComposites(double[] values)
		{
			SetScaleComposites(-1, values);
		}

		protected internal virtual void SetScaleComposites(int drivingScale, double[] values)
		{
		}

		/// <summary>
		/// Base rows disable the composite, waste and productivity columns.
		/// </summary>
		public virtual bool IsScale1CompositeEnabled
		{
			get { return false; }
		}

		public virtual bool IsScale2CompositeEnabled
		{
			get { return false; }
		}

		public virtual bool IsScale3CompositeEnabled
		{
			get { return false; }
		}

		public virtual bool IsWasteEnabled
		{
			get { return false; }
		}

		public virtual bool IsProductivityFactorEnabled
		{
			get { return false; }
		}

		/// <summary>
		/// Eventually used by maintenance labor.
		/// </summary>
		[DatabaseColumn("ShiftsPerDay", SqlDbType.Float, 8)]
		public double ShiftsPerDay
		{
			get
			{
				return GetColumnDouble("ShiftsPerDay");
			}

			set
			{
				if (SetColumnValueDirect("ShiftsPerDay", value))
					UpdateIsDelta();
			}
		}

		[DatabaseColumn("DaysPerWeek", SqlDbType.Float, 8)]
		public double DaysPerWeek
		{
			get
			{
				return GetColumnDouble("DaysPerWeek");
			}

			set
			{
				if (SetColumnValueDirect("DaysPerWeek", value))
					UpdateIsDelta();
			}
		}

		/// <summary>
		/// Values are converted to UTC before storing.
		/// </summary>
		[DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsReadOnly = true,
			HumanReadableIndex = 99.1f, IsDateDefaultNow = true)]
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

		[DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50, IsReadOnly = true,
			HumanReadableIndex = 99.2f)]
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

		public override string UniqueDescriptor
		{
			// Uses CostItem without a null check, so it expects the row to have a cost item.
			get { return String.Format("Line Number {0} on Cost Item {1}", RowNumber, CostItem.ReadableWbsCode); }
		}

		public override string ToString()
		{
			return String.Format("{0} {1} on {2}", UIContent.ReadableNameResource, Description, CostItem);
		}

		/// <summary>
		/// Names of the employment kinds; GetEmploymentType returns one of these, while
		/// EmploymentType stores the displayed kind as an int.
		/// </summary>
		public enum EmploymentTypes
		{
			AssemblyEmployment,
			ResourceEmployment,
			MaintenanceLaborAssemblyEmployment,
			MaintenanceLaborResourceEmployment,
			equipment,
			EquipmentCommitment,
			Indirect
		}

		/// <summary>
		/// Stores current employment type as displayed to the user.  Enumeration.
		/// </summary>
		[DatabaseColumn("EmploymentType", SqlDbType.Int, 4, IsEnumeration = true)]
		public int EmploymentType
		{
			get
			{
				return GetColumnInt("EmploymentType");
			}

			set
			{
				SetColumnValueDirect("EmploymentType", value);
			}
		}

		[DatabaseColumn("IsHourly", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual bool IsHourly
		{
			get { return false; }
		}

		/// <summary>
		/// For Payroll items, the output pay hours will only reflect the
		/// input work hours multiplied by the Pay Hours Ratio.
		/// </summary>
		public virtual double PayHoursRatio
		{
			get { return 1; }
		}

		/// <summary>
		/// Both dirty helpers resolve CostItem first; a null cost item makes them do nothing.
		/// </summary>
		protected internal void SetDBECostsDirty()
		{
			SetDBECostsDirty(CostItem);
		}

		protected internal void SetCostsDirty()
		{
			SetCostsDirty(CostItem);
		}

		private void SetDBECostsDirty(CostItem costItem)
		{
			if (costItem != null)
				costItem.SetDBECostsDirty();
		}

		/// <summary>
		/// Requires mIsInitialized, and runs inside a BatchHelper so the cost item's dirty handling
		/// is batched in this job.
		/// </summary>
		protected void SetCostsDirty(CostItem costItem)
		{
			if (mIsInitialized && costItem != null)
				using (new BatchHelper(mJob, mFactory))
					costItem.SetCostsDirty();
		}

		// This property is settable to support EmploymentFactory.GetEmployment to ensure tree
		// on disk matches tree in memory
		private void SetRowNumber(int rowNumber)
		{
			int oldRowNumber = RowNumber;

			if (rowNumber != oldRowNumber && rowNumber > 0)
			{
				CostItem costItem = CostItem;
				// The parent employment is the sibling scope passed to GetEmployments; it is null
				// for top-level rows.
				Employment employment = (Employment)Parent;

				if (costItem != null)
				{
					using (new BatchHelper(mJob, mFactory))
					{
						// Caller is assumed to be after a requested row number value
						if (rowNumber > oldRowNumber)
							rowNumber++;

						// Ensure that no Employments have the requested Row Number
						ArrayList employments = ((EmploymentFactory)mFactory).GetEmployments(mJob, costItem, employment, rowNumber);
						employments = new ArrayList(employments);	// avoid modifying cached object
						// Sorting uses CompareTo, so order follows dependency and then RowNumber.
						employments.Sort();

						for (int index = 0; index < employments.Count; index++)
						{
							Employment otherEmployment = (Employment)employments[index];

							// Don't increment requested Employment, assume it will be set correctly later
							if (otherEmployment != this)
								otherEmployment.SetColumnValueDirect("RowNumber", otherEmployment.RowNumber + 1);
						}

						// This does not result in a recursive call
						SetColumnValueDirect("RowNumber", rowNumber);

						// Repack Employments.  This also resorts Employment collection.
						employments = ((EmploymentFactory)mFactory).GetEmployments(mJob, costItem, employment, 0);
						employments = new ArrayList(employments);	// avoid modifying cached object
						employments.Sort();

						// Final repack assigns consecutive numbers in sorted order, closing any
						// gaps left by the move.
						for (int index = 0; index < employments.Count; index++)
							((Employment)employments[index]).SetColumnValueDirect("RowNumber", index + 1);
					}
				}
			}
		}

		/// <summary>
		/// Empty in the base; called when the cost item changes and after clone overwrite.
		/// </summary>
		public virtual void UpdateResourceUtilizationCount()
		{
		}

		/// <summary>
		/// Calls SetResourceUID for derived employment types as needed.
		/// </summary>
		protected override void CreateChildren()
		{
			// Mainly to create MaintenanceLabors
			SetResourceUID(ResourceUID, true);

			// Probably already done by SetResourceUID
			SetCostsDirty(CostItem);
		}

		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource,
			ref object proposedValue, ref UserInterface.ValidationResult validationResult)
		{
			// Rejects a RowNumber of zero or less before any base validation; SetDefaultValues' -1
			// bypasses this by writing directly.
			if (columnName == "RowNumber" && (int)proposedValue <= 0)
				return false;

			return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
		}

		/// <summary>
		/// Owning row for dependent employments; a non-empty value makes IsDependentEmployment
		/// true.
		/// </summary>
		[DatabaseColumn("OwnerEmploymentUID", SqlDbType.UniqueIdentifier, 16,
			IsOwner = true, FactoryName = "TalvoNix.CostItemServices.EmploymentFactory")]
		public virtual Guid OwnerEmploymentUID
		{
			get
			{
				return GetColumnGuid("OwnerEmploymentUID");
			}

			set
			{
				SetColumnValueDirect("OwnerEmploymentUID", value);
			}
		}

		public virtual bool IsDependentEmployment
		{
			get { return OwnerEmploymentUID != Guid.Empty; }
		}

		/// <summary>
		/// Base rows report ResourceEmployment; derived types return their own kind.
		/// </summary>
		public virtual EmploymentTypes GetEmploymentType()
		{
			return EmploymentTypes.ResourceEmployment;
		}

		/// <summary>
		/// Used internally to account for changes in OT/HT hours in a "Custom Cost" Maintenance Labor
		/// when OT/HT hours are varied in its Owner Employment.  Records assocaited with Resource
		/// Employments do not and should not need to subscribe to PEAT via ResourceEmployment.
		/// </summary>
		protected internal virtual void OnOwnerEmploymentActualHoursChanged()
		{
		}

		#region Maintenance Labor Members

		[DatabaseColumn("MaintenanceLaborUnitCost", SqlDbType.Float, 8, HumanReadableIndex = 100.1f, IsReadOnly = true, IsCloneable = false,
			DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("MaintenanceLaborUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity MaintenanceLaborUnitCost
		{
			get { return GetColumnUnitQuantity("MaintenanceLaborUnitCost"); }
			set
			{
				SetColumnValueDirect("MaintenanceLaborUnitCost", value);
			}
		}

		[DatabaseColumn("MaintenanceLaborTotalCost", SqlDbType.Float, 8, HumanReadableIndex = 100.2f, IsReadOnly = true, IsCloneable = false,
			DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("MaintenanceLaborTotalCost", ViewDependency.Currency)]
		public virtual double MaintenanceLaborTotalCost
		{
			get { return GetColumnDouble("MaintenanceLaborTotalCost"); }
			set { SetColumnValueDirect("MaintenanceLaborTotalCost", value); }
		}

		// Hourly Resource Employments and Assembly Employments in Resource Assemblies used in Maintenance Setups
		// use Cost Item setups for calculations
		protected virtual double GetDefaultWorkHours(CostItem costItem)
		{
			return costItem.DefaultWorkHours;
		}

		protected virtual double GetDefaultPayHours(CostItem costItem)
		{
			return costItem.DefaultPayHours;
		}

		protected virtual double GetDefaultScale1Composite(CostItem costItem)
		{
			return costItem.DefaultScale1Composite;
		}

		protected virtual double GetDefaultScale2Composite(CostItem costItem)
		{
			return costItem.DefaultScale2Composite;
		}

		protected virtual double GetDefaultScale3Composite(CostItem costItem)
		{
			return costItem.DefaultScale3Composite;
		}

		/// <summary>
		/// Pay rules come from the cost item unless overridden.
		/// </summary>
		public virtual bool IsPayRulesFromCostItem => true;

		public virtual void UpdateMaintenanceLaborSetup()
		{
		}

		/// <summary>
		/// The array is created once and filled with NaN. It is static, so every Employment and
		/// every scale receives the same instance, and a caller writing into it would change it for
		/// all.
		/// </summary>
		public virtual double[] GetDisplayedTotalCosts(int scale)
		{
			if (mDummyTotalCosts == null)
			{
				mDummyTotalCosts = CostCategoryManager.CreateCostsArray();
				for (int index = 0; index < mDummyTotalCosts.Length; index++)
					mDummyTotalCosts[index] = Double.NaN;
			}
			return mDummyTotalCosts;
		}

		public virtual double[] GetDisplayedUnitCosts(int scale)
		{
			// Shared static array like GetDisplayedTotalCosts, but left as
			// CostCategoryManager.CreateCostsArray returns it.
			if (mDummyUnitCosts == null)
				mDummyUnitCosts = CostCategoryManager.CreateCostsArray();
			return mDummyUnitCosts;
		}

		#endregion

		/// <summary>
		/// Per-period quantities as text, parsed by PeriodQuantityUtil.GetPeriodQuantityValues in
		/// UpdateQuantitiesFromPeriods.
		/// </summary>
		[DatabaseColumn("PeriodQuantityText", SqlDbType.NVarChar, Int32.MaxValue, IsDisplayedInLookUpEdit = false)]
		public string PeriodQuantityText
		{
			get { return GetColumnString("PeriodQuantityText"); }
			set
			{
				SetColumnValueDirect("PeriodQuantityText", value);
			}
		}

		public enum ResourcePeriodQuantityOption
		{
			Quantity,       // Employment is not hourly, period quantity represent the resource quantity
			WorkHours       // Employment is hourly, period quantity represent the work hours
		}

		/// <summary>
		/// Holds a ResourcePeriodQuantityOption value; it is read only for hourly rows.
		/// </summary>
		[DatabaseColumn("PeriodQuantityOptionID", SqlDbType.Int, 4, IsEnumeration = true)]
		public int PeriodQuantityOptionID
		{
			get { return GetColumnInt("PeriodQuantityOptionID"); }
			set { SetColumnValueDirect("PeriodQuantityOptionID", value); }
		}

		/// <summary>
		/// Rows on utilization-dependent cost items never use resource periods, even with a periods
		/// driver.
		/// </summary>
		public bool IsUsingResourcePeriods => CostDriver != null && CostDriver.IsPeriods && !(CostItem is UtilizationDependentCostItemBase);

		/// <summary>
		/// Having different number of period specified via "PeriodQuantityText" than the number of cost item scheduled periods,
		/// that may mean that something is wrong.
		/// </summary>
		[DatabaseColumn("HasPeriodCountMismatch", SqlDbType.Bit, 1, IsReadOnly = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
		public bool HasPeriodCountMismatch
		{
			get { return GetColumnBool("HasPeriodCountMismatch"); }
			set { SetColumnValueDirect("HasPeriodCountMismatch", value); }
		}

		// Cost item global scheduled updated quantities from its periodic quantities; the number of period
		// specified via "PeriodQuantityText" is expected to match the number scheduled periods, otherwise odd quantities
		// may result; a status (warning) message informs about the mismatch for this particular employment and its 
		// cost item.
		public void UpdateQuantitiesFromPeriods() => UpdateQuantitiesFromPeriods(CostItem.GetScheduledNumberOfPeriods());

		/// <summary>
		/// Sums the first scheduledNumberOfPeriods values, or all of them when the count is 0.
		/// Example: values {10, 20, 30} with 2 scheduled periods give 30 and a mismatch flag, since
		/// 3 != 2. With no parsed values no quantity is written, but a non-zero schedule still sets
		/// the mismatch. Distribution rows, and rows not using resource periods, only clear the
		/// flag.
		/// </summary>
		public void UpdateQuantitiesFromPeriods(int scheduledNumberOfPeriods)
		{
			// The count mismatch does not apply for allocation employment, it is its cost item that is marked as such
			if (!(IsAllocationDistribution || !IsUsingResourcePeriods))
			{
				double[] values = PeriodQuantityUtil.GetPeriodQuantityValues(PeriodQuantityText);

				// Sum up the needed number periods only, if there are more periods than the cost item scheduled periods,
				// they will be stored in the record but not used
				if (values.Length != 0)
				{
					double quantity = 0;

					for (int index = 0; index < values.Length; index++)
					{
						// The bitwise OR evaluates both operands; the result is the same as a
						// logical OR here.
						if (scheduledNumberOfPeriods == 0 | index < scheduledNumberOfPeriods)
							quantity += values[index];
					}

					// The payroll product, hourly -> Work Hours datafield to be updated
					if (IsHourly)
					{
						// For hourly rows entered as quantity, the sum is multiplied by the cost
						// item's hours per period before being stored as ActualWorkHours.
						if (PeriodQuantityOptionID == (int)ResourcePeriodQuantityOption.Quantity)
							quantity *= GUI.PeriodResourceQuantityDialog.GetHoursPerPeriod(CostItem);

						ActualWorkHours = quantity;
					}
					else  // Update Quantity - the number of thousands for earth works, etc.
					{
						// Goes through the QuantityLessWaste setter, so the stored Quantity
						// includes the waste percentage.
						QuantityLessWaste = new Quantity(this, quantity, ViewDependentValueType.Normal);
					}
				}

				// The period quantity count does not match than the cost item scheduled number of periods
				HasPeriodCountMismatch = scheduledNumberOfPeriods != 0 && values.Length != scheduledNumberOfPeriods;
			}
			else
				HasPeriodCountMismatch = false;
		}

		/// <summary>
		/// The same case test that paints a row as non-contributing also blanks its summary value.
		/// </summary>
		public override object GetPropertyValueForCustomSummary(ColumnInfo info, bool isCollapsed)
		{
			// Show the representing column's summary as blank if this cost item is not contributing
			if (IsContributing(info.PropertyName))
				return null;

			return base.GetPropertyValueForCustomSummary(info, isCollapsed);
		}

		/// <summary>
		/// Static column indexes start at -1 and are read by the QuantityRollUpUID and CostItemUID
		/// getters.
		/// </summary>
		internal static int mQuantityRollUpUIDColumnIndex = -1;
		internal static int mCostItemUIDColumnIndex = -1;
		// Dummy cost item unit costs for maintenance labor employments with this employment's payrules (only set when unique pay rules in effect)
		private static double[] mDummyTotalCosts = null;
		/// <summary>
		/// Lazily created shared arrays handed out by GetDisplayedTotalCosts and
		/// GetDisplayedUnitCosts.
		/// </summary>
		private static double[] mDummyUnitCosts = null;
		#endregion
	}
}
