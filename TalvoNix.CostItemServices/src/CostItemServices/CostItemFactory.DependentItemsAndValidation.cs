using TalvoNix.CostItemServices.GUI;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TalvoNix.CostItemServices
{
	public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
    {
        #region Get Valid UID Choices
        public override Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
		{
			if (columnInfo.mColumnName == "DefaultCostCurveUID")
			{
				Filter filter = new Filter();
				// Each condition is OR-ed, so the only choices offered are these three curves.
				filter.AddCondition("UID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR,
					CostCurveFactory.GetFactory().GetEmployedCostItemCostCurve(job).UID).IsLiteral = true;

				filter.AddCondition("UID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR,
					CostCurveFactory.GetFactory().GetCostItemPeriodsCostCurve(job).UID).IsLiteral = true;

				filter.AddCondition("UID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR,
					CostCurveFactory.GetFactory().GetResourcePeriodsCostCurve(job).UID).IsLiteral = true;

				return filter;
			}
			// A negative mIndex would break the WBS lookup below, so WBS-column filtering is
			// skipped and the later checks apply.
			if (columnInfo.mIndex >= 0) // Make sure we have an index, otherwise the GetWbsUID below might break
			{
				// Handle any columns "??UID" that contain an item's WBS Code
				// e.g. GenericExpanderListColumns' WBSItemUID
				if (CostItemGUIUtils.IsWbsUIDColumn(columnInfo.mColumnName))
				{
					Guid wbsUID = WbsFactory.GetFactory().GetWbsUID(job, columnInfo.mIndex);

					Filter wbsFilter = new Filter();
					wbsFilter.AddCondition("WbsUID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR,
					wbsUID).IsLiteral = true;

					return wbsFilter;
				}
			}
			if (columnInfo.mColumnName == "PayItemUID")
			{
				Filter filter = new Filter();
				// Only leaf pay items are offered.
				filter.AddCondition("IsLeaf", Condition.OperatorType.EQUAL, true);
				return filter;
			}
			return base.GetValidChoicesFilter (job, columnInfo);
		}
		#endregion

		#region Dependent Cost Items

		/// <summary>
		/// Creates a new cost item for the job and adds it as a child of the root cost item
		/// </summary>
		/// <param name="job">job</param>
		/// <param name="insertAtCostItem">The dependent item that the new item will be added before</param>
		public CostItem InsertDependentCostItem(Job job, CostItem.CostItemTypes costItemType, CostItem insertAtCostItem)
		{
			CostItem result = null;

			// Insertion is allowed at the end (null), at the job item, or before an item that
			// permits predefined inserts. Otherwise nothing is created and null is returned.
			if (insertAtCostItem == null || insertAtCostItem.IsJobItem || insertAtCostItem.CanInsertPredefinedBefore)
			{
				using (BatchHelper batchHelper = new BatchHelper(job, this))
				{
					result = CreateCostItem(job, null, costItemType);

					if (result != null)
					{
						// Can't insert before job item
						if (insertAtCostItem?.IsJobItem == true)
							insertAtCostItem = null;

						// Move it to become a child of the root
						result.MoveTo(GetRootCostItem(job), insertAtCostItem);

						if (job.IsLibraryJob && result.IsAutoInclude)
						{
							// we should only auto include this item if theres an item that includes it already
							if (GetPredefinedDependentCostItems(job).OfType<CostItem>().Any(ci => ci.IsAutoInclude))
							{
								ArrayList changes = new ArrayList();
								changes.Add(new ColumnChangeInfo(result.UID, true, false));
								RequestColumnChange(job, InputSource.Normal, "IsAutoInclude", -1, changes, true, CurrentRequest);
							}
						}
					}
				} // batchHelper
			}
			return result;
		}

		/// <summary>
		/// Get the root job item which the user can't see in the UI
		/// </summary>
		/// <param name="job">job</param>
		/// <returns>a CostItem</returns>
		internal CostItem GetRootDisconnectedCostItem(Job job)
		{
			return GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Disconnected);
		}

		/// <summary>
		/// Get (create if necessary) the root job item which the user can't see in the UI
		/// </summary>
		/// <param name="job">job</param>
		/// <returns>a CostItem</returns>
		internal CostItem GetOrCreateRootDisconnectedCostItem(Job job)
		{
			CostItem result = GetRootDisconnectedCostItem(job);
			if (result == null)
			{
				result = CreateDisconnectedCostItem(job, CostItem.PredefinedItemIds.Disconnected, CostItem.PredefinedItemIds.Disconnected.ToString());
				// The root disconnected item gets a take-off quantity of 1.
				result.TakeOffQuantity = new Quantity(result, 1, ViewDependentValueType.Normal);
			}
			return result;
		}

		/// <summary>
		/// Creates a low priority Forecast Detail item.
		/// </summary>
		/// <param name="job">job to create the item in</param>
		/// <param name="templateItem">item to use for copying some values or null</param>
		public CostItem CreateDisconnectedForecastDetailCostItem(Job job, CostItem templateItem, string description)
		{			
			// The root is created outside the batch so the child's WBS code can be built from it.
			GetOrCreateRootDisconnectedCostItem(job);
			using (BatchHelper batchHelper = new BatchHelper(job, this))
			{
				// Actually creates the item as a child of the root disconnected item
				CostItem result = CreateDisconnectedCostItem(job, CostItem.PredefinedItemIds.ForecastDetail, description);

				// Copy some values from the template item
				if (templateItem != null)
				{
					result.UnitOfMeasureUID = templateItem.UnitOfMeasureUID;
					result.SetTakeOffQuantity(templateItem.TakeOffQuantity);
					result.CopyDetailsFromAnotherCostItem(templateItem, false, true, false, true);
					result.CopyAdjustmentFromAnotherCostItem(templateItem);
				}
				return result;

			} // batchHelper
		}


		/// <summary>
		/// Creates an item owned by the job for use as a disconnected assembly representative by
		/// the cost item assembly
		/// </summary>
		/// <param name="job">the job</param>
		/// <param name="assembly">the assembly to create the item for</param>
		public CostItem CreateDisconnectedAssemblyComponentCostItem(Job job, CostItemAssembly assembly)
		{
			GetOrCreateRootDisconnectedCostItem(job);
			using (BatchHelper batchHelper = new BatchHelper(job, this))
			{
				CostItem result = CreateDisconnectedCostItem(job, CostItem.PredefinedItemIds.AssemblyComponent, assembly.Description);
				result.QuantityDriver = QuantityDriverFactory.GetFactory().GetFixedQuantityDriver(job);
				result.UnitOfMeasureUID = UnitOfMeasureFactory.GetFactory().GetEachUM(job).UID;
				result.CostItemAssemblyUID = assembly.UID;
				return result;
			}
		}
		
		public CostItem CreateDisconnectedMergePreviewCostItem(Job job, CostItem ci)
		{
			GetOrCreateRootDisconnectedCostItem(job);
			using (BatchHelper batchHelper = new BatchHelper(job, this))
			{
				return CreateDisconnectedCostItem(job, CostItem.PredefinedItemIds.MergePreview, ci.Description ?? "");
			}
		}

		private CostItem CreateDisconnectedCostItem(Job job, CostItem.PredefinedItemIds predefinedID, string description)
		{
			string wbsCode;
			if (predefinedID == CostItem.PredefinedItemIds.Disconnected)
			{
				// The root disconnected item itself gets no WBS code here and is left to
				// CreateCostItem.
				wbsCode = null;
			}
			else
			{
				var rootWbsItem = GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Disconnected);
				// The new child's code is the root disconnected code plus the next ordinal. For
				// example, a root coded "7" with 2 children gives "7.3". This requires the root to
				// exist, which is why the public creators call GetOrCreateRootDisconnectedCostItem
				// first.
				wbsCode = rootWbsItem.WbsCode + "." + (rootWbsItem.Children.Count + 1).ToString();
			}

			CostItem result;
			using (BatchHelper batchHelper = new BatchHelper(job, this))
			{
				try
				{
					// CreatedPredefinedItemId is static and is read while CreateCostItem runs. The
					// finally block clears it even if creation throws, so a later ordinary
					// CreateCostItem never inherits a predefined id.
					CostItem.CreatedPredefinedItemId = predefinedID;
					result = CreateCostItem(job, wbsCode, CostItem.CostItemTypes.CostItem);
				}
				finally
				{
					CostItem.CreatedPredefinedItemId = null;
				}
				// This is just an artifact for display only
				result.IsCBSItem = false;
				result.Description = description;
			}
			return result;
		}

		#endregion //disconnected stuff

		#region IAllowedBusinessActionsOwner Implementation

		public override bool AlwaysRequestColumnChange(ColumnInfo columnInfo)
        {
            // AllowAsBuiltChoice always goes through the request path, so its veto in
            // PreProcessDataColumnEvents always runs.
            return columnInfo.mColumnName == "AllowAsBuiltChoice";
        }

		/// <summary>
		/// Overriden to do column veto checks directly when multiple items are changed.  Done here
		/// to prevent a dialog for each item.
		/// </summary>
		protected override bool PreProcessDataColumnEvents(Job job, string columnName, ArrayList columnChangeInfos)
		{
			bool result = base.PreProcessDataColumnEvents(job, columnName, columnChangeInfos);
			if (result)
			{
				if (columnName == "IsSuspendedByUser")
				{
					// GetCostItem may return null for an unknown UID. That null would then reach
					// ValidateSuspendCostItems.
					var affectedCostItems = columnChangeInfos.OfType<ColumnChangeInfo>().Select(x => GetCostItem(job, x.mBusinessObjectUID)).ToList();
					result = ValidateSuspendCostItems(affectedCostItems, true, !IsBusinessObjectThread);
				}
				else if (columnName == "PayItemUID")
				{
					// get our column change infos and group them by pay item
					result = columnChangeInfos
						// get the resulting pay items and costitems from the column change events
						.OfType<ColumnChangeInfo>().Select(x => new { PayItem = PayItemFactory.GetFactory().GetPayItem(job, (Guid)x.mProposedValue), CostItem = GetCostItem(job, x.mBusinessObjectUID) })
						.ToList()
						// only include pay item , costitem combos where the pay item is suspended
						.Where(x => x.PayItem != null && x.PayItem.IsSuspended)
						// group them by the pay item
						.GroupBy(x => x.PayItem)
						// convert the pay items to a dictionary where the key is the pay item and the value is the list of cost items
						.ToDictionary(x => x.Key, x => x.Select(y => y.CostItem).ToList())
						// iterate all groups
						.All(
						x =>
							// for each group validate the costitems that are bound to the suspended pay item
							ValidateSuspendCostItems(x.Value, false, !IsBusinessObjectThread)
						);
				}
				else if (columnName == "AllowAsBuiltChoice")
				{
					string value = null;
					HashSet<Guid> guidUids = new HashSet<Guid>();
					// iterate all column change infos, since AllowAsBuiltChoice is not a data column, there will be multiple changes in most cases
					foreach (ColumnChangeInfo columnChangeInfo in columnChangeInfos)
					{
						// cache the proposed column value
						if (String.IsNullOrEmpty(value))
							value = columnChangeInfo.mProposedValue as string;
						// store the changed bo id in a hash set
						guidUids.Add(columnChangeInfo.mBusinessObjectUID);
					}
					// no column values can be set to null, so if there is none, fail
					if (String.IsNullOrEmpty(value))
						result = false;
					else
					{
						try
						{
							// convert the value to an enum
							CostItem.AllowAsBuiltChoices enumValue;
							// The value is parsed ignoring case. An unparsable value leaves result
							// unchanged, so the change still proceeds.
							if (Enum.TryParse(value, true, out enumValue))
							{
								// attach the value to the list
								CostItem.AllowAsBuiltChoices choice = enumValue;
								// ensure that we can allow the value to be set
								if (IsAllowAsBuiltChoiceAllowed != null)
								{
									// pull out all cost items, keep them lazy, since we do not want to load more than required
									AllowAsBuiltChoiceEventArgs eventArgs = 
										new AllowAsBuiltChoiceEventArgs
										(
											job,
											// we need to sort the bo ids, so that we run the veto in the same order every time
											guidUids.OrderBy(uid => uid).Select(uid => GetCostItem(job, uid)).Where(costItem => costItem != null),
											// send the value we convert to the event
											choice
										);

									// run the event
									IsAllowAsBuiltChoiceAllowed(this, eventArgs);

									// convert the event results to the result
									if (!eventArgs.IsAllowed)
									{
										// if we are tracking something, we want to show the fault
										if (!IsBusinessObjectThread && UIHelper.IsUserInteractionAllowed && !String.IsNullOrEmpty(eventArgs.Message))
											ErrorHandler.Instance.ShowError(UIContent.InvalidDataEntered, eventArgs.Message);

										result = false;
									}
								}
							}
						}
						catch
						{
							// Any exception from parsing or from a handler vetoes the whole
							// change.
							result = false;
						}
					}
				}
				else if (columnName == "TakeOffQuantity")
				{
					bool showPrompt = false;
					// No prompt runs on the business-object thread or when user interaction is
					// off. In those cases a zero quantity passes through.
					if (!IsBusinessObjectThread && UIHelper.IsUserInteractionAllowed)
					{
						foreach (ColumnChangeInfo info in columnChangeInfos)
						{
							Quantity q = info.mProposedValue as Quantity;
							// If quantity is now zero check for hours so we don't show the prompt multiple times
							if (q != null && q.StoredValue == 0)
							{
								CostItem ci = GetCostItem(job, info.mBusinessObjectUID);
								if (ci != null && ci.IsLeaf && ci.Hours != 0)
								{
									showPrompt = true;
									break;
								}
							}
						}
						if (showPrompt)
							result = PromptSetZeroQuantity();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Centralized prompt so this code is in only one place.
		/// </summary>
		/// <returns>User chose 'yes'</returns>
		internal static bool PromptSetZeroQuantity()
		{
			bool[] userResponse = UserPreferences.GetUserResponse(SetZeroQuantityResponseCode);
			// A stored response of any length counts as yes, without checking the stored value.
			if (userResponse != null && userResponse.Length != 0)
				return true;
			return BusinessObjectManager.Instance.GetConfirmationFromUser(SetZeroQuantityResponseCode, UIContent.PromptSetZeroQuantity, null /* owner */, true, true, false);
				
		}

		private static void HandleJobFactoryPreProcessDataColumnChanges(Job bidMasterJob, string columnName, ArrayList columnChangeInfos, CancelEventArgs e)
		{
			if (e.Cancel)
				return;

			if (!IsBusinessObjectThread && columnName == "IsScheduleSuspendedItems")
			{
				// Prompt to not schedule suspended items, and bail if they say cancel
				bool preventChange = false;
				foreach (ColumnChangeInfo info in columnChangeInfos)
				{
					// Only a proposed value of false can trigger the prompt. Turning scheduling
					// back on always passes.
					if (false.Equals(info.mProposedValue))
					{
						Job job = JobFactory.GetFactory().GetJob(info.mBusinessObjectUID);
						// we arent scheduling it, so we are suspending them, first, ensure the job is loaded
						// second, check that it has any cost items that are suspended and scheduled
						if (job != null && (!job.IsLoaded || (GetFactory().GetBusinessObjects(job, "IsSuspended", true).Cast<CostItem>().Any(x => x.IsScheduled))))
						{
							preventChange = true;
							break;
						}
					}
				}
				if (preventChange)
					e.Cancel = !BusinessObjectManager.Instance.GetConfirmationFromUser(
						UIContent.CostItemFactoryBubbleHelpDoNotScheduleSuspended,
						null);
			}
		}
		#endregion

		#region Suspend Cost Items

		/// <summary>
		/// This method determines if the cost items can be suspended given the current state of all the cost items.  If they can't
		/// be then the operation will be canceled with an appropriate error message.  The validation fails if:
		/// <list type="bullet">
		/// <item>The cost item has tracking details</item>
		/// <item>The cost item has or its children have current budget</item>
		/// </list>
		/// </summary>
		public bool ValidateSuspendCostItems(IEnumerable<CostItem> costItems, bool isTogglingCostItem, bool showPromptsAndErrors)
		{
			string errMessage, errDetails;
			bool result = ValidateSuspendCostItems(costItems, isTogglingCostItem, showPromptsAndErrors, out errMessage, out errDetails);

			// The non-short-circuit & evaluates both operands. The error is shown only when a
			// message exists and prompts are enabled.
			if (!String.IsNullOrEmpty(errMessage) & showPromptsAndErrors)
			{
				ErrorHandler.Instance.ShowError(errMessage, errDetails);
			}

			return result;
		}

		/// <summary>
		/// This method determines if the cost items can be suspended given the current state of all the cost items.  If they can't
		/// be then the operation will be canceled with an appropriate error message.  The validation fails if:
		/// <list type="bullet">
		/// <item>The cost item has tracking details</item>
		/// <item>The cost item has or its children have current budget</item>
		/// </list>
		/// Also prompts to suspend Scheduled CostItems if the user has scheduled work in progress
		/// </summary>
		public bool ValidateSuspendCostItems(IEnumerable<CostItem> costItems, bool isTogglingCostItem, bool showPromptsAndErrors, out string errText, out string errDetails)
		{
			errDetails = null;
			errText = null;

			// An empty input always validates. First() below depends on this check returning early
			// for an empty sequence.
			if (!costItems.Any())
				return true;

			// All items are assumed to belong to the job of the first one. That job is used only
			// for the scheduled-item prompt.
			var job = costItems.First().JobAttachedTo;

			bool result = true;

			var allCostItems = costItems.ToList();
			
			// Add CBS Items
			foreach (var ci in costItems)
			{
				// AccumulateChildrenInclusive descends only through CBS children, and the result
				// includes ci itself.
				var cbsItems = CostItem.AccumulateChildrenInclusive<CostItem>(ci, x => x.Children.OfType<CostItem>().Where(y => y.IsCBSItem));
				allCostItems.AddRange(cbsItems);
			}
			// A selected item may also be a CBS descendant of another selected item. Distinct
			// keeps it from being listed twice in error details.
			allCostItems = allCostItems.Distinct().ToList();

			// Tracking Details
			IOrderedEnumerable<CostItem> needsCleanedCostItems = allCostItems.Where(ci=>!ci.IsSuspended && ci.IsBeingTracked).OrderBy(ci=>ci.HiddenSort);
			if (needsCleanedCostItems.Any())
			{
				errText = UIContent.CostItemSuspendJobTrackingDetailsExist;
				errDetails = String.Join("\n", needsCleanedCostItems.Select(ci=>ci.ToString()).ToArray());
				result = false;
			}

			// Budget
			if (result)
			{
				// The budget checks use only the items passed in, not the CBS descendants added
				// above. The child-budget check below covers the descendants through
				// HasChildrenWithCurrentBudget.
				needsCleanedCostItems = costItems.Where(ci => !ci.IsSuspended && ci.HasCurrentBudget).OrderBy(ci => ci.HiddenSort);
				if (needsCleanedCostItems.Any())
				{
					errText = UIContent.CostItemSuspendBudgetExists;
					errDetails = String.Join("\n", needsCleanedCostItems.Select(ci => ci.ToString()).ToArray());
					result = false;
				}
			}

			// Budget included in children
			if (result)
			{
				needsCleanedCostItems = costItems.Where(ci => !ci.IsSuspended && ci.HasChildrenWithCurrentBudget).OrderBy(ci => ci.HiddenSort);
				if (needsCleanedCostItems.Any())
				{
					errText = UIContent.CostItemSuspendChildrenWithBudgetExist;
					errDetails = String.Join("\n", needsCleanedCostItems.Select(ci => ci.ToString()).ToArray());
					result = false;
				}
			}

			// Suspended Items can't be on the Schedule, warn user (only if previous checks are passing)
			if (result && showPromptsAndErrors)
			{
				// The prompt's answer becomes the result. Declining it cancels the suspend even
				// though every prior check passed.
				if (costItems.FirstOrDefault(ci => ci.IsScheduled && !ci.IsSuspended) != null)
				{
					result = GetFactory().PromptSuspendScheduledCostItem(job);
				}
			}
			
			// CostItems can't be suspended if they are unsuspended directly and there is an associated Pay Item that is suspended
			if (result && showPromptsAndErrors && isTogglingCostItem)
			{
				// This error is shown but does not change result, so the change still goes ahead.
				var list = allCostItems
					.Where(x => x.IsSuspendedByUser && x.IsPayItemSuspended).ToList();
				if (list.Any())
				{
					ErrorHandler.Instance.ShowError(UIContent.ErrorUnsuspendCostItemWithSuspendedPayItem,
						String.Join("\n", list.Select(ci => ci.ToString()).ToArray()));
				}


			}

			// CostItems can't be suspended if you have a package price with quote awards that bind to those costitems
			if (result && showPromptsAndErrors)
			{
				// This error is also shown without changing result.
				var needsCleanedList = allCostItems.Where(ci => !ci.IsSuspended && ci.GetIsAwardedToPackagePriceQuote(out _))
					.OrderBy(ci => ci.HiddenSort).ToList();

				if (needsCleanedList.Any())
				{
					ErrorHandler.Instance.ShowError(UIContent.QuoteAwardPackagePriceSuspendingCostItem,
						String.Join("\n", needsCleanedList.Select(ci => ci.ToString()).ToArray()));
				}
			}
			return result;
		}
		#endregion // Suspend Cost Items

		#region Private Methods

		/// <summary>
		/// Return true if the specifies move/copy of the costItems to the parents is allowed in regards
		/// to customer owned fields.
		/// </summary>
		internal bool OnIsMoveAllowed(Job srcJob, Job dstJob, IEnumerable<ITrackable> costItems, IEnumerable<ITrackable> parents)
		{
			if (IsMoveAllowed != null)
			{
				var ev = new IsMoveAllowedEventArgs(this, srcJob, dstJob, costItems, parents);
				IsMoveAllowed(this, ev);
				// When interaction is off, or the handler gives no messages, the move is refused
				// silently.
				if (!ev.IsAllowed)
				{
					if (UIHelper.IsUserInteractionAllowed && ev.ErrorMessages.Any())
					{
						// UIHelper.IsUserInteractionAllowed here means a UI element initiated this request!
						ErrorHandler.Instance.ShowError(UIContent.CommonValidation, string.Join("\n\n", ev.ErrorMessages));
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// We are about to proceed with a move/copy operation.
		/// </summary>
		internal void OnCostItemsMoving(Job job)
		{
			if (CostItemsMoving != null)
				CostItemsMoving(job);
		}
		#endregion // Private Methods

		/// <summary>
		/// Returns the WBS of the level above this wbs code, or the root if there is no wbs at the
		/// above level.
		/// </summary>
		/// <param name="job">job</param>
		/// <param name="wbsCode">a wbs code</param>
		/// <returns>the wbs of the level above the code</returns>
		protected internal string GetParentWbsCode(Job job, string wbsCode)
		{
			bool parseSuccessful = true;
			string[] codes = wbsCode.Trim().Split('.');
			StringBuilder buildWbs = new StringBuilder();
			string parentWbs = "0";
			try
			{
				// Rather than backup code trying to understand the formating guidelines
				// of the wbs, this will reformat the code with no spaces and only integers.
				// Furthermore, the wbs will be validated in the process ensuring no errors occur.
				for (int i = 0; i < codes.Length; ++i)
				{
					// Each segment is re-emitted as a plain integer. For example, " 3. 04.1"
					// becomes "3.4.1" and its parent is "3.4". A non-numeric segment throws
					// FormatException, which leaves parentWbs at "0". An out-of-range segment
					// throws OverflowException, which is not caught here.
					int validatedCode = int.Parse(codes[i], CultureInfo.InvariantCulture);
					if (i > 0)
						buildWbs.Append('.');
					buildWbs.Append(validatedCode);
				}
			}
			catch (FormatException)
			{
				parseSuccessful = false;
			}
			if (parseSuccessful)
			{
				// With no dot, for example "5", parentWbs stays "0".
				int index = buildWbs.ToString().LastIndexOf('.');
				if (index > -1)
				{
					parentWbs = buildWbs.ToString().Substring(0, index);
				}
			}
			CostItem parentCostItem = GetCostItem(job, parentWbs);
			// Any lookup that misses falls back to the root item, as does any predefined parent.
			// The two exceptions are ForecastDetail and MergePreview, which stay as parents.
			if (parentCostItem == null || (parentCostItem.IsPredefined && parentCostItem.PredefinedID != (int)CostItem.PredefinedItemIds.ForecastDetail && parentCostItem.PredefinedID != (int)CostItem.PredefinedItemIds.MergePreview))
				parentCostItem = GetRootCostItem(job);
			return parentCostItem.WbsCode;
		}
		
		#region Plug Days

		public void PromptCalculatePlugDays(Job job, ArrayList costItems)
		{
			bool superiorsSelected = false;
			bool subordinatesSelected = false;
			bool superiorsRolledUp = false;
			bool isScheduleRolledUp = false;
			for (int i = 0; i < costItems.Count; ++i)
			{
				CostItem costItem = (CostItem)costItems[i];
				if (costItem.IsLeaf)
				{
					subordinatesSelected = true;
				}
				else if (costItem.IsPlugDaysAutoCalculated) // Not expected, but support it anyway
				{
					superiorsSelected = true;
				}
				else
				{
					// The index is decremented after RemoveAt so the element that shifts into slot
					// i is still checked on the next pass. The ArrayList is the caller's own list,
					// so the removal is visible to the caller.
					costItems.RemoveAt(i--);
					if (!job.IsScheduleRollUpPlugDaysAutoCalculate) // Superior selected and can't change it
					{
						isScheduleRolledUp = true;
					}
					else // Superior selected and warn if it isn't selected
					{
						superiorsRolledUp = true;
					}
				}
			}

			if (isScheduleRolledUp) // Warns of schedule roll up thing
			{
				Utility.MessageBoxShow(UIContent.CostItemFactoryWarnCalculatePlugDaysRolledUpSuperior);
				superiorsSelected = false;
				// Rolled-up superiors are dropped. If no leaves were selected, nothing is left to
				// calculate.
				if (!subordinatesSelected) // Then we have to fail
					return;
			}
			else if (superiorsRolledUp && (superiorsSelected || subordinatesSelected)) // Information
			{
				Utility.MessageBoxShow(UIContent.CostItemFactoryWarnCalculatePlugDaysSuperiorNotRolledUp);
			}

			if (!superiorsSelected && !subordinatesSelected)
			{
				Utility.MessageBoxShow(UIContent.CostItemFactoryWarnCalculatePlugDaysSelection);
			}
			else
			{
				RemoveCostItems(costItems, !superiorsSelected, !subordinatesSelected);
				// A second filter is applied after the dialog, based on which kinds the user chose
				// to calculate. Work is queued only if items remain.
				if (costItems.Count > 0)
				{
					using (CostItemCalculatePlugDaysForm form = new CostItemCalculatePlugDaysForm(costItems.Count, superiorsSelected, subordinatesSelected))
					{
						if (form.ShowDialog(GuiThreadInvoker.ActiveMainDialog) == DialogResult.OK)
						{
							form.SaveUserPreferences(superiorsSelected, subordinatesSelected);
							bool removeSuperiors = superiorsSelected && !form.CalculateSuperiorPlugDays;
							bool removeSubordinates = subordinatesSelected && !form.CalculateSubordinatePlugDays;
							RemoveCostItems(costItems, removeSuperiors, removeSubordinates);
							if (costItems.Count > 0)
							{
								BusinessObjectRequestManager.RequestWork(new Job[] { job }, this, "CalculatePlugDaysWork", "Calculate Plug Days", job, costItems);
							}
						}
					}
				}
			}
		}

		private void RemoveCostItems(ArrayList costItems, bool removeSuperiors, bool removeSubordinates)
		{
			if (removeSuperiors || removeSubordinates)
			{
				// Same pattern as the caller: i is decremented after each removal so no element is
				// skipped while removing in place.
				for (int i = 0; i < costItems.Count; ++i)
				{
					bool isLeaf = ((CostItem)costItems[i]).IsLeaf;
					if ((isLeaf && removeSubordinates) || (!isLeaf && removeSuperiors))
						costItems.RemoveAt(i--);
				}
			}
		}

		// NOTE: the method signature for this must ALWAYS accept job and ArrayList as the only two parameters.
		private void CalculatePlugDaysWork(Job job, ArrayList costItems)
		{
			// Sort the cost items in order from lowest level to highest level to make the process simpler (all children will get calculated before the parents).
			costItems.Sort();
			// Sort then Reverse puts the items deepest first, so each parent's plug days are reset
			// after its children's. Dropping the Reverse would reset parents from children that
			// have not been recalculated yet.
			costItems.Reverse();

			using (new BatchHelper(job, this))
			{
				foreach (CostItem costItem in costItems)
				{
					costItem.ResetPlugDays(true);
				}
			}
		}
		#endregion // Plug Days
	}
}
