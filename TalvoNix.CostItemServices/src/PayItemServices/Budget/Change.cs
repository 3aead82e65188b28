/*
 * Models one numbered budget or contract change on a job as a database-backed business object,
 * with attributed column properties and a Pending/Approved/Rejected status workflow. Approving
 * first runs VerifyCanApprove to collect violation messages from the affected cost items and pay
 * items. SetChangeStatus then records the new status inside one batch across the related
 * factories. When a contract change is approved, that step turns pay item candidates into real pay
 * items; when a change is rejected or revised with no approved detail left, it turns them back
 * into candidates. Calculate sums the budget and contract change details into the net columns.
 * ChangeID doubles as the change's position in the job's ordered list, so setting it reorders
 * every change through the factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.UserInterface;
using TalvoNix.UnitConversionServices;
using TalvoNix.PayItemServices.Budget.GUI;

namespace TalvoNix.PayItemServices.Budget
{
	/// <summary>
	/// The status and type are stored as integer columns, ChangeStatusId and ChangeTypeId. They are
	/// also exposed as enum member names through the non-database columns ChangeStatus and
	/// ChangeType.
	/// </summary>
	[Serializable]
	public class Change : BusinessObject
	{
		/// <summary>
		/// Passing this value to the public constructor leaves the ChangeID column unset, so
		/// SetChangeID can later pick the next free number.
		/// </summary>
		public const int DefaultChangeID = -1;

		/// <summary>
		/// Static cache shared by every instance on every job. It is filled on the first
		/// IsChildCostCategoryIndex call and kept sorted so that Array.BinarySearch can be used on
		/// it.
		/// </summary>
		private static int[] mChildCostCategoryIndexes;

		protected internal Change()
		{
		}

		/// <summary>
		/// Builds an existing change from a loaded row; the column values go to the base object as
		/// they stand.
		/// </summary>
		protected internal Change(Job job, object[] columnValues, ChangeFactory factory) : base(job, columnValues, factory)
		{
		}

		public Change(Job job, int id, ChangeFactory factory) : base(job, factory)
		{
			if (id == DefaultChangeID)
			{
				return;
			}
			// Writes the column directly rather than through the ChangeID setter, which would
			// trigger a reorder of all changes on the job.
			SetColumnValueDirect("ChangeID", id);
		}

		public override Type GetRecordDialogType()
		{
			return typeof(BudgetAndContractChangesRecordDialog);
		}


		// Prechange database columns

		[DatabaseColumn("ChangeID", System.Data.SqlDbType.Int, 4, 
			IsUnique = true, IsUniqueDescriptor = true)]
		public int ChangeID
		{
			get
			{
				return GetColumnInt("ChangeID");
			}
			set
			{
				// Assigning does not store value as given. It moves this change to that one-based
				// position, and the stored ID then comes from the factory's renumbering.
				ReorderChanges(value);
			}
		}

		[DatabaseColumn("Description", System.Data.SqlDbType.NVarChar, 300)]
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

		[DatabaseColumn("ChangeStatusId", System.Data.SqlDbType.Int, 4, 
			IsEnumeration = true)]
		public int ChangeStatusId
		{
			get
			{
				return GetColumnInt("ChangeStatusId");
			}
			set
			{
				SetColumnValueDirect("ChangeStatusId", value);
			}
		}

		[DatabaseColumn("ChangeStatus", System.Data.SqlDbType.NVarChar, 50, 
			IsDatabaseColumn = false, UsePredefinedValues = true,
			IsNullAllowed = false, IsLocalized = true)]
		public string ChangeStatus
		{
			get
			{
				// Enum.GetName returns null when the stored ID matches no ChangeStatuses member,
				// for example 5.
				return Enum.GetName(typeof (ChangeStatuses), ChangeStatusId);
			}
			set
			{
				// The old name is captured before the ID changes so that the update notification
				// carries both the previous and the new status.
				string old = ChangeStatus;
				// Text that fails to parse is ignored without error. Enum.TryParse also accepts
				// numeric text, so "1" sets Approved.
				if(Enum.TryParse(value, out ChangeStatuses status))
				{
					ChangeStatusId = (int) status;
					// IsApproved and IsRejected are derived from the status, so their updates are
					// raised only when this status update call returns true.
					if (OnBusinessObjectUpdated("ChangeStatus", old, ChangeStatus))
					{
						OnBusinessObjectUpdated("IsApproved", IsApproved);
						OnBusinessObjectUpdated("IsRejected", IsRejected);
					}
				}
			}
		}

		[DatabaseColumn("Note", System.Data.SqlDbType.NVarChar, int.MaxValue)]
		public string Note
		{
			get
			{
				return GetColumnString("Note");
			}
			set
			{
				SetColumnValueDirect("Note", value);
			}
		}

		/// <summary>
		/// Read-only in the editor; SetDefaultValues fills it from the current request time when
		/// the change is created.
		/// </summary>
		[DatabaseColumn("CreateDate", System.Data.SqlDbType.DateTime, 8, 
			UseDateTimeEditor = true, IsReadOnly = true)]
		public DateTime CreateDate
		{
			get
			{
				return GetColumnDateTime("CreateDate");
			}
			set
			{
				SetColumnValueDirect("CreateDate", value);
			}
		}

		/// <summary>
		/// Written by SetChangeStatus: the request time on approval, and
		/// DataAccessManager.EmptyDateTime on rejection or revision.
		/// </summary>
		[DatabaseColumn("ApprovedDate", System.Data.SqlDbType.DateTime, 8, 
			UseDateTimeEditor = true, IsReadOnly = true)]
		public DateTime ApprovedDate
		{
			get
			{
				return GetColumnDateTime("ApprovedDate");
			}
			set
			{
				SetColumnValueDirect("ApprovedDate", value);
			}
		}

		/// <summary>
		/// Set to the approving user by SetChangeStatus and to null on rejection or revision.
		/// </summary>
		[DatabaseColumn("ApprovedBy", System.Data.SqlDbType.NVarChar, 50, 
			IsReadOnly = true)]
		public string ApprovedBy
		{
			get
			{
				return GetColumnString("ApprovedBy");
			}
			set
			{
				SetColumnValueDirect("ApprovedBy", value);
			}
		}

		[DatabaseColumn("ChangeTypeId", System.Data.SqlDbType.Int, 4, 
			IsEnumeration = true)]
		public int ChangeTypeId
		{
			get
			{
				return GetColumnInt("ChangeTypeId");
			}
			set 
			{
				SetColumnValueDirect("ChangeTypeId", value); 
			}
		}

		[DatabaseColumn("ChangeType", System.Data.SqlDbType.NVarChar, 50, 
			IsDatabaseColumn = false, UsePredefinedValues = true,
			IsNullAllowed = false, IsLocalized = true)]
		public string ChangeType
		{
			get
			{
				return Enum.GetName(typeof (ChangeTypes), ChangeTypeId);
			}
			set
			{
				string old = ChangeType;				
				// Unparseable text leaves the type unchanged. Unlike ChangeStatus, the update here
				// is raised without checking its result.
				if(Enum.TryParse(value, out ChangeTypes type))
				{
					ChangeTypeId = (int)type;
					OnBusinessObjectUpdated("ChangeType", old, ChangeType);
				}
			}
		}

		// database set

		[DatabaseColumn("BudgetItemsAreAccounts", System.Data.SqlDbType.Bit, 1)]
		public bool BudgetItemsAreAccounts
		{
			get
			{
				return GetColumnBool("BudgetItemsAreAccounts");
			}
			set
			{
				SetColumnValueDirect("BudgetItemsAreAccounts", value);
			}
		}


		// post-change database columns

		[DatabaseColumn("UserTag1UID", System.Data.SqlDbType.UniqueIdentifier, 
			16, HumanReadableIndex = 100, 
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.Budget.CompositeChangeDetailFactory")]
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


		[DatabaseColumn("UserTag2UID", System.Data.SqlDbType.UniqueIdentifier, 
			16, HumanReadableIndex = 101,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.Budget.CompositeChangeDetailFactory")]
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

		[DatabaseColumn("UserTag3UID", System.Data.SqlDbType.UniqueIdentifier, 
			16, HumanReadableIndex = 102,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.Budget.CompositeChangeDetailFactory")]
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

		[DatabaseColumn("UserDefined1", System.Data.SqlDbType.NVarChar, 250, 
			HumanReadableIndex = 103,
			CaptionFactoryName = "TalvoNix.PayItemServices.Budget.CompositeChangeDetailFactory",
			IsHyperlinkingAllowed = true)]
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

		[DatabaseColumn("UserDefined2", System.Data.SqlDbType.NVarChar, 250, 
			HumanReadableIndex = 104,
			CaptionFactoryName = "TalvoNix.PayItemServices.Budget.CompositeChangeDetailFactory",
			IsHyperlinkingAllowed = true)]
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


		[DatabaseColumn("UserDefined3", System.Data.SqlDbType.NVarChar, 250,  
			HumanReadableIndex = 105, 
			CaptionFactoryName = "TalvoNix.PayItemServices.Budget.CompositeChangeDetailFactory",
			IsHyperlinkingAllowed = true)]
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

		[DatabaseColumn("LastChanged", System.Data.SqlDbType.DateTime, 8, 
			IsDateDefaultNow = true)]
		public DateTime LastChanged
		{
			get
			{
				return GetColumnDateTime("LastChanged");
			}
			set
			{
				// Stored as universal time; for example, a local 10:00 at UTC+2 is stored as
				// 08:00. The getter returns the stored value without converting it back.
				SetColumnValueDirect("LastChanged", value.ToUniversalTime());
			}
		}


		[DatabaseColumn("LastChangedBy", System.Data.SqlDbType.NVarChar, 50)]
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


		// UI readonly

		[DatabaseColumn("NetBudgetChange", System.Data.SqlDbType.Float, 8, 
			DecimalPrecision = DecimalPrecision.CurrencyRate, 
			FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NetBudgetChange", ViewDependency.Currency)]
		public double NetBudgetChange
		{
			get
			{
				return GetColumnDouble("NetBudgetChange");
			}
			set
			{
				SetColumnValueDirect("NetBudgetChange", value);
			}
		}

		[DatabaseColumn("NetContractChange", System.Data.SqlDbType.Float, 8, 
			DecimalPrecision = DecimalPrecision.CurrencyRate, 
			FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NetContractChange", ViewDependency.Currency)]
		public double NetContractChange
		{
			get
			{
				return GetColumnDouble("NetContractChange");
			}
			set
			{
				SetColumnValueDirect("NetContractChange", value);
			}
		}


		[DatabaseColumn("NetManHourChange", System.Data.SqlDbType.Float, 8,
			DecimalPrecision = DecimalPrecision.Two)]
		public double NetManHourChange
		{
			get
			{
				return GetColumnDouble("NetManHourChange");
			}
			set
			{
				SetColumnValueDirect("NetManHourChange", value);
			}
		}


		[DatabaseColumn("CurrencyUID", System.Data.SqlDbType.UniqueIdentifier, 
			16, 
			IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
			IsNullAllowed = false, 
			IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get
			{
				// Always reports the job's default currency, so a value passed to the setter is
				// not what this getter returns.
				return mJob.DefaultCurrencyUID;
			}
			set
			{
				base.CurrencyUID = value;
			}
		}

		[DatabaseColumn("DisplayedCurrencyName", System.Data.SqlDbType.NVarChar, 
			200 * 2, 
			IsDatabaseColumn = false)]
		public string DisplayedCurrencyName
		{
			get
			{
				// Reads the name of DisplayedCurrency rather than the column that the setter
				// writes.
				return DisplayedCurrency.Name;
			}
			set
			{
				SetColumnValueDirect("DisplayedCurrencyName", value);
			}
		}

		/// <summary>
		/// Computed from ChangeStatusId and not stored; IsColumnReadOnly and the Can* checks depend
		/// on it.
		/// </summary>
		[DatabaseColumn("IsApproved", System.Data.SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsApproved
		{
			get
			{
				return ChangeStatusId == (int)ChangeStatuses.Approved;
			}
		}

		[DatabaseColumn("IsRejected", System.Data.SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsRejected
		{
			get
			{
				return ChangeStatusId == (int)ChangeStatuses.Rejected;
			}
		}

		/// <summary>
		/// This and the next three flags compare ChangeTypeId with a single ChangeTypes member, so
		/// exactly one of them is true for any defined type.
		/// </summary>
		public bool IsBudgetMove
		{
			get
			{
				return ChangeTypeId == (int)ChangeTypes.BudgetMove;
			}
		}

		public bool IsContractChange
		{
			get
			{
				return ChangeTypeId == (int)ChangeTypes.ContractChange;
			}
		}		
		
		public bool IsQuantityChange
		{
			get
			{
				return ChangeTypeId == (int)ChangeTypes.QuantityChange;
			}
		}

		public bool IsContractUnitPriceChange
		{
			get
			{
				return ChangeTypeId == (int)ChangeTypes.ContractUnitPriceChange;
			}
		}


		/// <summary>
		/// A new change starts as a Pending budget move stamped with the request time. It then
		/// receives the next ChangeID before the base defaults run.
		/// </summary>
		protected override void SetDefaultValues()
		{
			SetColumnValueDirect("ChangeStatusId", (int) ChangeStatuses.Pending);
			SetColumnValueDirect("ChangeTypeId", (int)ChangeTypes.BudgetMove);
			SetColumnValueDirect("CreateDate", BusinessObjectFactory.CurrentRequest.Time);
			SetChangeID();
			base.SetDefaultValues();
		}

        /// <summary>
        /// Deletes every budget and contract change detail of this change inside one batch covering
        /// the change and the three detail factories.
        /// </summary>
        protected override object[] DeleteEx(object caller)
		{
			using(new BatchHelper(mJob, CompositeChangeDetailFactory.GetFactory(), 
				mFactory, BudgetChangeDetailFactory.GetFactory(), 
				ContractChangeDetailFactory.GetFactory()))
			{
				// The query result is copied into a list first, so deleting a detail does not
				// disturb the sequence being walked. Each detail is deleted with this change as
				// caller and then dropped from the front of the list.
				var budgetChangeDetails = GetBudgetChangeDetails().ToList();
				while(budgetChangeDetails.Count > 0)
				{
					budgetChangeDetails[0].Delete(this);
					budgetChangeDetails.RemoveAt(0);
				}

				var contractChangeDetails = GetContractChangeDetails().ToList();
				while(contractChangeDetails.Count > 0)
				{
					contractChangeDetails[0].Delete(this);
					contractChangeDetails.RemoveAt(0);
				}
			}
			return null;
		}


		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// An approved or rejected change is read-only in every column; only pending changes
			// defer to the base rule.
			if(IsApproved)
			{
				return true;
			}
			if(IsRejected)
			{
				return true;
			}
			return base.IsColumnReadOnly(columnName, inputSource);
		}


		public override DisplayStyle GetDisplayStyle(string columnName)
		{
			var ret = base.GetDisplayStyle(columnName);
			// The three net totals and the currency name are marked not hyperlinkable, and
			// ChangeStatus is marked NoChange; other columns keep the base style unchanged.
			if (columnName == "NetBudgetChange" || columnName == "NetContractChange" ||
			    columnName == "NetManHourChange" || columnName == "DisplayedCurrencyName")
			{
				// Even though these are db columns, we don't want the columns to show up
				// in column search.  Therefore, don't let the column be hyperlinkable
				ret = ret | DisplayStyle.NotHyperLinkable;
			}
			else if (columnName == "ChangeStatus")
			{
				// The ChangeStatus is a database column and since it is hyperlinkable,
				// we don't want the column showing up on the Change side of things
				ret = ret | DisplayStyle.NoChange;
			}

			return ret;
		}


		public IEnumerable<BudgetChangeDetail> GetBudgetChangeDetails()
		{
			// Loads the details whose ChangeUID equals this change's UID, keeping only those of
			// the detail type.
			return BudgetChangeDetailFactory.GetFactory().GetBusinessObjects(mJob, "ChangeUID", UID).OfType<BudgetChangeDetail>();
		}


		public IEnumerable<ContractChangeDetail> GetContractChangeDetails()
		{
			return ContractChangeDetailFactory.GetFactory().GetBusinessObjects(mJob, "ChangeUID", UID).OfType<ContractChangeDetail>();
		}


		[DatabaseColumn("HasDetails", System.Data.SqlDbType.Bit, 1, 
			IsDatabaseColumn = false)]
		public bool HasDetails
		{
			get
			{
				// Uses counts rather than loading objects. If budget details exist, the contract
				// count is not queried.
				return BudgetChangeDetailFactory.GetFactory().GetBusinessObjectsCount(mJob, "ChangeUID", UID) > 0 ||
					ContractChangeDetailFactory.GetFactory().GetBusinessObjectsCount(mJob, "ChangeUID", UID) > 0;
			}
		}


		[DatabaseColumn("IsPayItemOwner", System.Data.SqlDbType.Bit, 1, 
			IsDatabaseColumn = false)]
		public bool IsPayItemOwner
		{
			get
			{
				// False when the change has no contract details.
				return GetContractChangeDetails().Any(d => d.IsPayItemOwner);
			}
		}


		/// <summary>
		/// A closed change can never be approved. A change that is not a budget move, or whose net
		/// budget change is zero, is allowed here and validated later by VerifyCanApprove.
		/// </summary>
		public bool CanApprove
		{
			get
			{
				if(IsApproved)
				{
				    return false;
				}

				if(IsRejected)
				{
				    return false;
				}

				if(!IsBudgetMove || IsZero(NetBudgetChange))
				{
				    return true; // The budget move validation occurs during the Change/Approve operation
				}

				// We cannot approve a budget move that has un-approved changes.
				ColumnInfo columnInfo = mFactory.GetColumnInfo("NetBudgetChange");
				// The residual is converted to the displayed currency and rounded to the precision
				// of the NetBudgetChange column. For example, at precision 2 a displayed 0.004
				// rounds to zero and approval is allowed, while 0.01 blocks it.
				int precision = DecimalPrecisionController.FormatInfo.GetPrecision(columnInfo.DecimalPrecision, columnInfo.FieldFormat, out FieldFormat _);
				double net = UtilityServices.Configuration.Rounder.RegularRounder.Round(GetDisplayedTotalCostValue(NetBudgetChange), precision);
				return IsZero(net);
			}
		}


		/// <summary>
		/// Uses the same rule as CanApprove: an unbalanced budget move, after rounding to displayed
		/// precision, can be neither approved nor rejected.
		/// </summary>
		public bool CanReject
		{
			get
			{
				if(IsApproved)
				{
					return false;
				}
				if(IsRejected)
				{
					return false;
				}

				if(!IsBudgetMove || IsZero(NetBudgetChange))
				{
					return true; // The budget move validation occurs during the Change/Approve operation
				}

				// We cannot approve a budget move that has un-approved changes.
				ColumnInfo columnInfo = mFactory.GetColumnInfo("NetBudgetChange");
				int precision = DecimalPrecisionController.FormatInfo.GetPrecision(columnInfo.DecimalPrecision, columnInfo.FieldFormat, out var _);
				double net = UtilityServices.Configuration.Rounder.RegularRounder.Round(GetDisplayedTotalCostValue(NetBudgetChange), precision);
				return IsZero(net);
			}
		}


		public bool CanRevise
		{
			get
			{
				// Only an approved or rejected change can be revised.
				bool ret = IsApproved || IsRejected;
				if(ret)
				{
					// If this is an approved contract change, then we have to make sure
					// it doesn't have any pay item dependencies
					Guid budgetItemUID = GetContractChangeDetails().Where(d => d.IsPayItemOwner).Select(d => d.BudgetItemUID).FirstOrDefault();
					if(!Guid.Empty.Equals(budgetItemUID))
					{
						// If there are any dependent contract change details, then we cannot revise
						var dependentChangeDetails = ContractChangeDetailFactory.GetFactory().GetBusinessObjects(mJob, "BudgetItemUID", budgetItemUID).OfType<ContractChangeDetail>();
						// Revision is blocked if any contract detail of another change refers to
						// the same budget item.
						if(dependentChangeDetails.Any(d => d.ChangeUID != UID))
						{
							ret = false;
						}
					}
				}
				return ret;
			}
		}


		public bool CanCreatePayItem
		{
			get
			{
				// True only for pending or other non-closed contract or unit price changes.
				if((IsContractChange || IsContractUnitPriceChange) && (!IsApproved && !IsRejected))
				{
					return true;
				}
				return false;
			}
		}


		/// <summary>
		/// Builds one violation message per item and shows them together. It returns false when any
		/// cost item or pay item violation is found.
		/// </summary>
		internal bool VerifyCanApprove()
		{
			var costItemViolations = new Dictionary<CostItem, string>();
			var accountViolations = new Dictionary<Account, string>();
			var payItemViolations = new Dictionary<IPayItem, string>();

			// Cost item and account limits are checked only for budget-side change types; contract
			// and unit price changes skip this step.
			if(!IsContractChange && !IsContractUnitPriceChange)
			{
				// Distinct ensures a budget item touched by several details is checked once.
				var budgetItems = GetBudgetChangeDetails().Select(d => d.BudgetItem).Distinct().ToList();
				foreach(var costItemBudgetItem in budgetItems.OfType<CostItemBudgetItem>())
				{
					var costItem = costItemBudgetItem.CostItem;
					if(costItem != null)
					{
						var changeValues = costItemBudgetItem.GetChangeValues(this);
						var message = changeValues?.GetViolationMessage(costItem);
						if(!string.IsNullOrEmpty(message))
						{
							// Keyed by item, so a later message for the same item would replace an
							// earlier one.
							costItemViolations[costItem] = message;
						}
					}
				}
				foreach(var accountBudgetItem in budgetItems.OfType<AccountBudgetItem>())
				{
					var account = accountBudgetItem.Account;
					if(account != null)
					{
						var changeValues = accountBudgetItem.GetChangeValues(this);
						var message = changeValues?.GetViolationMessage(account);
						if(!string.IsNullOrEmpty(message))
						{
							accountViolations[account] = message;
						}
					}
				}
			}

			PayItemBudgetItemFactory payItemBudgetItemFactory = PayItemBudgetItemFactory.GetFactory();
			bool isTakeOffQuantityInvalid = false;
			// Contract details are grouped by BudgetItemUID, and each group's pay item budget item
			// is fetched once from the factory.
			foreach(var payItemBudgetItem in GetContractChangeDetails().Select(d => d.BudgetItemUID).Distinct()
				.Select(uid => payItemBudgetItemFactory.GetBudgetItem(mJob, uid)))
			{
				IPayItem payItem = payItemBudgetItem.CurrentPayItem;
				// Budget items that have no current pay item are skipped.
				if(payItem != null)
				{
					var changeValues = payItemBudgetItem.GetChangeValues(this, true);
					changeValues.Normalize();
					var message = changeValues?.GetViolationMessage(payItem);
					if(!string.IsNullOrEmpty(message))
					{
						payItemViolations[payItem] = message;
						// A single invalid take-off quantity among the failing pay items switches
						// the caption to the suspended one.
						isTakeOffQuantityInvalid |= !changeValues.IsTakeOffQuantityValid;
					}
				}
			}

			if(costItemViolations.Any() || payItemViolations.Any())
			{
				// Without user interaction the method still returns false, only without the
				// dialog.
				if(UIHelper.IsUserInteractionAllowed)
				{
					string caption = isTakeOffQuantityInvalid ? UIContent.ChangeApproveValidationSuspended :
					    UIContent.ChangeApproveValidationFailed;
					// One message per line: cost item messages sorted by HiddenSort come first,
					// then pay item messages sorted by PositionCode.
					string details = string.Join("\n", costItemViolations.OrderBy(e => e.Key.HiddenSort).Select(e => e.Value)
						.Concat(payItemViolations.OrderBy(e => e.Key.PositionCode).Select(e => e.Value)).ToArray());
					ErrorHandler.Instance.ShowError(caption, details);
				}
				return false;
			}
			return true;
		}


		/// <summary>
		/// Revising a closed change can delete the pay items it owns (see SetChangeStatus), so each
		/// owned pay item must pass the delete check first. Pending changes always pass.
		/// </summary>
		internal bool VerifyCanRevise()
		{
			if(IsApproved || IsRejected)
			{
				var payItemBudgetItemFactory = PayItemBudgetItemFactory.GetFactory();
				foreach(var payItemBudgetItem in GetContractChangeDetails().Where(d => d.IsPayItemOwner).Select(d => d.BudgetItemUID).Distinct()
					.Select(uid => payItemBudgetItemFactory.GetBudgetItem(mJob, uid)))
				{
					var payItem = payItemBudgetItem.PayItem;
					if(payItem != null)
					{
						if(!payItem.IsDeleted && !payItem.IsDeleted)
						{
							try
							{
								// The first pay item that cannot be deleted shows its detailed
								// message and stops the check with false.
								payItem.VerifyCanBeDeleted(true);
							}
							catch(BusinessObjectDeleteException e)
							{
								ErrorHandler.Instance.ShowError(UIContent.ChangeReviseValidationFailed, e.DetailedMessage);
								return false;
							}
						}
					}
				}
			}
			return true;
		}



		internal void Approve()
		{
			// Stamps the approval with the current request's time and user name.
			Approve(BusinessObjectRequestProcessor.CurrentRequest.Time, BusinessObjectRequestProcessor.CurrentRequestData.UserName);
		}


		internal void Approve(DateTime approvedDate, string userName)
		{
			// Does nothing, without error, when CanApprove is false.
			if(CanApprove)
			{
				SetChangeStatus(approvedDate, userName, ChangeStatuses.Approved);
			}
		}


		internal void Reject()
		{
			if(CanReject)
			{
				// Rejection clears the approval date and user.
				SetChangeStatus(DataAccessManager.EmptyDateTime, null, ChangeStatuses.Rejected);
			}
		}


		internal void Revise()
		{
			// Checks only the status; CanRevise and VerifyCanRevise are not consulted here.
			if(IsApproved || IsRejected)
			{
				SetChangeStatus(DataAccessManager.EmptyDateTime, null, ChangeStatuses.Pending);
			}
		}


		/// <summary>
		/// Lazily builds the sorted cache and then binary-searches it. For example, with the cache
		/// [2, 5, 9], index 5 returns true and index 4 returns false.
		/// </summary>
		private bool IsChildCostCategoryIndex(int index)
		{
			if(mChildCostCategoryIndexes == null)
			{
				mChildCostCategoryIndexes = CostCategoryManager.ChildCostCategoryIndices.ToArray();
				Array.Sort(mChildCostCategoryIndexes);
			}
			return Array.BinarySearch(mChildCostCategoryIndexes, index) >= 0;
		}
				


		/// <summary>
		/// Runs inside one batch spanning every factory it touches. After the batch closes, it
		/// marks the pay item order dirty if any pay item was created or deleted, then recalculates
		/// this change.
		/// </summary>
		private void SetChangeStatus(DateTime approvedDate, string userName, ChangeStatuses newStatus)
		{
			var payItemFactory = PayItemFactory.GetFactory();
			var payItemCandidateFactory = PayItemCandidateFactory.GetFactory();
			var costItemBudgetItemFactory = CostItemBudgetItemFactory.GetFactory();
			var payItemBudgetItemFactory = PayItemBudgetItemFactory.GetFactory();

			bool hasChanges = false;

			using(new BatchHelper(mJob, payItemFactory, payItemCandidateFactory, mFactory, 
				costItemBudgetItemFactory, payItemBudgetItemFactory, 
				BudgetChangeDetailFactory.GetFactory(), ContractChangeDetailFactory.GetFactory()))
			{
				ApprovedBy = userName;
				ApprovedDate = approvedDate;
				// Set through the ChangeStatus property rather than the ID, so that the status,
				// IsApproved and IsRejected updates are raised.
				ChangeStatus = Enum.GetName(typeof (ChangeStatuses), newStatus);

				// Every budget item reached by a budget detail is recalculated once, because
				// approval or rejection changes which amounts count.
				foreach(var budgetItem in GetBudgetChangeDetails().Select(d => d.BudgetItem).Distinct())
				{
					// The recalculation is important if we are approving or rejecting changes
					budgetItem.RequestCalculation();
				}
				foreach(var payItemBudgetItem in GetContractChangeDetails().Select(d => d.BudgetItemUID).Distinct()
					.Select(uid => payItemBudgetItemFactory.GetBudgetItem(mJob, uid)))
				{
					// IsApproved already reflects the new status written above.
					if(IsApproved)
					{
						var payItem = payItemBudgetItem.PayItem;
						// On approval, a pay item budget item without a pay item gets a new pay
						// item. Its values are copied from the candidate, when one exists.
						if(payItem == null)
						{
							payItem = payItemFactory.CreateDefaultBusinessObject(mJob, null) as PayItem;
							// The owning detail is captured before any links change, so it can be
							// refreshed once the new pay item is attached.
							var payItemRepresentativeDetail = payItemBudgetItem.Details.FirstOrDefault(d => d.IsPayItemOwner);
							var payItemCandidate = payItemBudgetItem.PayItemCandidate;
							if(payItemCandidate != null)
							{
								payItem.CopyValuesFrom(payItemCandidate);
								// Severe the connection to avoid the database trigger which is overriding the Payment Controls                            
								payItemCandidate.BudgetItem = null;
							}

							// The budget item and the pay item are linked both ways before the
							// candidate is deleted.
							payItemBudgetItem.PayItem = payItem;
							payItem.BudgetItem = payItemBudgetItem;
							if(payItemCandidate != null)
							{
								payItemCandidate.Delete();
							}

							// Force the changes to get recalculated for the new Pay Item
							if(payItemRepresentativeDetail != null)
							{
								// Raising these updates makes the owning detail recompute its
								// quantity and total price against the new pay item.
								payItemRepresentativeDetail.OnBusinessObjectUpdated("PayItemQuantity", payItemRepresentativeDetail.PayItemQuantity);
								payItemRepresentativeDetail.OnBusinessObjectUpdated("PayItemTotalPrice", payItemRepresentativeDetail.PayItemTotalPrice);								
							}

							hasChanges = true;
						}
					}
					else
					{
						var changeDetails = payItemBudgetItem.Details;
						// A pay item is turned back into a candidate only when one detail owns it
						// and none of the budget item's details is approved. A pay item still used
						// by an approved change is therefore kept.
						if(changeDetails.Any(d => d.IsPayItemOwner) && changeDetails.All(d => !d.IsApproved))
						{
							var payItem = payItemBudgetItem.PayItem;
							if(payItem != null)
							{
								var payItemRepresentativeDetail = payItemBudgetItem.Details.FirstOrDefault(d => d.IsPayItemOwner);

								// The pay item is unlinked before it is deleted.
								payItem.BudgetItem = null;

								var payItemCandidate = payItemBudgetItem.PayItemCandidate;
								// An existing candidate is reused; otherwise one is created from
								// the pay item's values and linked both ways.
								if(payItemCandidate == null)
								{
									payItemCandidate = payItemCandidateFactory.CreateDefaultBusinessObject(mJob, null) as PayItemCandidate;
									payItemCandidate.CopyValuesFrom(payItem);
									payItemBudgetItem.PayItemCandidate = payItemCandidate;
									payItemCandidate.BudgetItem = payItemBudgetItem;
								}

								payItem.Delete();
								if(payItemRepresentativeDetail != null)
								{
									// The owning detail's quantity and price changes are reset
									// from the candidate's original pay quantity and total price,
									// bypassing setters. The updates are then raised so that
									// dependent values follow.
									payItemRepresentativeDetail.SetColumnValueDirect("QuantityChange", new Quantity(payItemRepresentativeDetail, payItemCandidate.OriginalPayQuantity));
									payItemRepresentativeDetail.SetColumnValueDirect("TotalPriceChange", payItemCandidate.TotalPrice);
									payItemRepresentativeDetail.OnBusinessObjectUpdated("PayItemQuantity", payItemRepresentativeDetail.PayItemQuantity);
									payItemRepresentativeDetail.OnBusinessObjectUpdated("PayItemTotalPrice", payItemRepresentativeDetail.PayItemTotalPrice);
								}

								hasChanges = true;
							}
						}
					}
					// Each pay item budget item is recalculated whichever branch ran, including
					// when nothing changed.
					payItemBudgetItem.Calculate(true);
				}
			}
			

			// Done after the batch closes and only when a pay item was created or deleted, so the
			// order is rebuilt once.
			if(hasChanges)
			{
				payItemFactory.SetPayItemOrderDirty(mJob);
				payItemCandidateFactory.SetPayItemOrderDirty(mJob);
			}

			RequestCalculation();
		}

		internal void RequestCalculation()
		{
			// During a batch on this job, the calculation is queued with the factory; otherwise it
			// runs immediately.
			if(mFactory.IsBatchOperationInProgress(mJob))
			{
				((ChangeFactory)mFactory).RequestCalculation(this);
			}
			else
			{
				Calculate();
			}
		}

		/// <summary>
		/// Sums TotalBudgetChange and ManHourChange over the budget details, and TotalPriceChange
		/// over the contract details. With no details all three totals become 0.
		/// </summary>
		internal void Calculate()
		{
			using(new BatchHelper(mJob, mFactory))
			{
				// A single pass over the budget details, using an anonymous pair as the running
				// total.
				var result = GetBudgetChangeDetails().Aggregate(new { BudgetChange = 0d, ManHourChange = 0d }, (total, detail) => new { BudgetChange = total.BudgetChange + detail.TotalBudgetChange, ManHourChange = total.ManHourChange + detail.ManHourChange });
				NetBudgetChange = result.BudgetChange;
				// A total that IsZero treats as zero is stored as exactly 0. This is what the
				// IsZero(NetBudgetChange) shortcut in CanApprove and CanReject sees.
				if(IsZero(NetBudgetChange))
				{
					NetBudgetChange = 0;
				}
				NetManHourChange = result.ManHourChange;
				if(IsZero(NetManHourChange))
				{
					NetManHourChange = 0;
				}
								
				NetContractChange = GetContractChangeDetails().Aggregate(0d, (total, detail) => total + detail.TotalPriceChange);
				if(IsZero(NetContractChange))
				{
					NetContractChange = 0;
				}
			}
		}

		/// <summary>
		/// Moves this change to a new one-based position in the descending list, read from its end
		/// (the lowest ID first), and hands the whole list back to the factory to renumber. The value
		/// is clamped to the list ends: 0 or below goes to the front, and anything past the end goes
		/// last. For example, with four other changes, a value of 9 becomes index 4, which is the
		/// last slot.
		/// </summary>
		private void ReorderChanges(int id)
		{
			// Reversing the descending list gives ascending ChangeID order, which is the order the
			// one-based position counts in.
			var orderedChanges = ((ChangeFactory)mFactory).GetChanges(mJob, descending: true).Reverse().ToList();
			// Removing this change first lets it be reinserted at its new slot. If it is not in
			// the list, Remove does nothing and the list only gains it.
			orderedChanges.Remove(this);
			if(--id < 0)
			{
				id = 0;
			}
			else if(id > orderedChanges.Count)
			{
				id = orderedChanges.Count;
			}
			orderedChanges.Insert(id, this);
			((ChangeFactory)mFactory).ReorderChanges(mJob, orderedChanges);
		}

		/// <summary>
		/// Gives a new change the next ID after the first entry of the descending list, the highest
		/// ID. A change with no
		/// predecessors gets 1. An ID that wraps to zero or below on overflow is also forced back
		/// to 1. An ID that is already positive is left alone.
		/// </summary>
		private void SetChangeID()
		{
			int changeId = 1;
			if(ChangeID <= 0)
			{
				// The first entry of the descending list is the change with the highest ChangeID.
				var lastChange = ((ChangeFactory)mFactory).GetChanges(mJob, descending: true).FirstOrDefault();
				if(lastChange != null)
				{
					changeId = lastChange.ChangeID + 1;
					if(changeId <= 0)
					{
						changeId = 1;
					}
				}
				SetColumnValueDirect("ChangeID", changeId);
			}
		}

		/// <summary>
		/// ChangeStatusId stores the numeric values, while ChangeStatus reads and parses the member
		/// names. Renaming a member therefore changes the text that is accepted.
		/// </summary>
		public enum ChangeStatuses
		{
			Pending = 0,
			Approved = 1,
			Rejected = 2,
		}

		/// <summary>
		/// ChangeTypeId stores the numeric values; BudgetMove is the type SetDefaultValues gives
		/// every new change.
		/// </summary>
		public enum ChangeTypes
		{
			BudgetMove = 0,
			ContractChange = 1,
			QuantityChange = 2,
			ContractUnitPriceChange = 3,
		}
	}
}
