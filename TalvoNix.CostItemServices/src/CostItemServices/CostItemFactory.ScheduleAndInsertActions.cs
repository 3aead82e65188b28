/*
 * Schedule data flows in both directions between cost items and an external schedule. Incoming
 * data updates cost item columns, progress and schedule relations on the business-object thread.
 * Cost items are created from schedule WBS and activity rows. The same factory decides whether a
 * drag-drop or paste onto a cost item moves, copies or inserts, and builds the matching prompt and
 * questions. Schedule processing is queued by ProcessScheduleData and run by
 * ProcessScheduleDataWork. Warnings found there are posted back to the GUI thread through
 * ShowScheduleWarnings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
	{
		/// <summary>
		/// Asks the user to confirm unscheduling; only the first entry is passed as context, so the
		/// list must hold at least one CostItem or the indexer throws.
		/// </summary>
		public bool VerifyUnschedule(ArrayList costItems)
		{
			return BusinessObjectManager.Instance.GetConfirmationFromUser(UIContent.ConfirmUnscheduleSelection, (CostItem)costItems[0], new bool[1]);
		}

		/// <summary>
		/// Returns the level picked in the confirmation dialog, or -1 when the dialog closes with
		/// anything other than OK; callers must treat -1 as cancelled.
		/// </summary>
		public int VerifyScheduleLevel()
		{
			int result = -1;
			using (CostItemScheduleConfirmationForm costItemScheduleConfirmationForm = new CostItemScheduleConfirmationForm())
			{
				if (costItemScheduleConfirmationForm.ShowDialog((IWin32Window)GuiThreadInvoker.ActiveMainDialog) == DialogResult.OK)
				{
					result = costItemScheduleConfirmationForm.ScheduleAtLevel;
				}
			}
			return result;
		}

		/// <summary>
		/// Runs inside one batch on this factory; root items only have their schedule dates reset
		/// when unscheduling, and other items are changed only when their parent's WbsCode column
		/// reads "0".
		/// </summary>
		private void SetCostItemsIsScheduledWork(Job job, ArrayList costItems, bool isScheduled, int scheduleAtLevel)
		{
			using (new BatchHelper(job, (BusinessObjectFactory)this))
			{
				foreach (CostItem costItem in costItems)
				{
					if (costItem.Parent == null)
					{
						if (!isScheduled)
						{
							costItem.ResetScheduleDates();
						}
					}
					else if (costItem.Parent.GetColumnString("WbsCode") == "0")
					{
						costItem.SetIsScheduled(scheduleAtLevel, isScheduled, true, true);
					}
				}
			}
		}

		/// <summary>
		/// Queues the work for the job rather than running it here; a null argument is replaced by
		/// the Type of its parameter, so every slot of the argument array is non-null.
		/// </summary>
		public void ProcessScheduleData(Job job, string schedule, ArrayList costItemDataList, ArrayList costItemRelationDataList)
		{
			Type workTargetType = typeof(CostItemFactory);
			string methodName = ProcessScheduleDataWorkMethodName;
			object[] arg = new object[4]
			{
				job,
				(object)schedule ?? typeof(string),
				(object)costItemDataList ?? typeof(ArrayList),
				(object)costItemRelationDataList ?? typeof(ArrayList)
			};
			BusinessObjectRequestManager.RequestWork(new Job[1]
			{
				job
			}, (object)workTargetType, methodName, (string)null, arg);
		}

		/// <summary>
		/// Runs as a queued request, and CurrentRequest is read first so each column change below
		/// is attached to it.
		/// </summary>
		private static void ProcessScheduleDataWork(Job job, string schedule, ArrayList costItemDataList, ArrayList costItemRelationDataList)
		{
			IRequest currentRequest = BusinessObjectRequestProcessor.CurrentRequest;
			// The job's tracking state is copied onto the request processor for the duration of
			// the work and reset to false in the finally block.
			bool isTrackingChanges = job.IsTrackingChanges;
			string scheduleProgressError = null;
			StringBuilder scheduleProgressErrorDetails = new StringBuilder();
			bool periodQuantityChanged = false;
			try
			{
				BusinessObjectRequestProcessor.TrackChangesFromBusinessObjectThread = isTrackingChanges;
				BusinessObjectManager.Instance.GetFactory("ProgressItems").BeginBatchOperation(job);
				BusinessObjectManager.Instance.GetFactory("ProgressItemDetails").BeginBatchOperation(job);
				// Employment batching is opened only when changes are not tracked, and it is
				// closed under the same test below.
				if (!isTrackingChanges)
				{
					EmploymentFactory.GetFactory().BeginBatchOperation(job);
				}
				// One step per cost item row, one per relation row and one extra for the final
				// recalculating step; skipped rows still step where shown so the bar reaches its
				// end.
				ProgressBarDialog.Instance.Init(costItemDataList.Count + ((costItemRelationDataList != null) ? costItemRelationDataList.Count : 0) + 1, string.Format(UIContent.CostItemFactoryProgressTitleUpdateHDFromSchedule, (object)CommonStrings.Tokens.Components.ProductNameEstimate));
				foreach (CostItemScheduleData costItemData in costItemDataList)
				{
					CostItem costItem = mInstance.GetCostItem(job, costItemData.CostItemUID);
					if (costItem == null)
					{
						continue;
					}
					ProgressBarDialog.Instance.Step(costItem.WbsCode);
					// Each column that the schedule row carries a value for becomes its own
					// column-change request, holding the item's UID, the current value and the
					// incoming value.
					for (int i = 0; i < CostItemScheduleData.ColumnNames.Length; i++)
					{
						if (costItemData.HasValue(i))
						{
							ColumnChangeInfo columnChangeInfo = new ColumnChangeInfo(costItemData.CostItemUID, costItem.GetColumnValue(CostItemScheduleData.ColumnNames[i]), costItemData.GetValue(i));
							ArrayList columnChanges = new ArrayList();
							columnChanges.Add(columnChangeInfo);
							BusinessObjectRequestManager.RequestColumnChange(job, (BusinessObjectFactory)GetFactory(), (InputSource)2, CostItemScheduleData.ColumnNames[i], -1, columnChanges, currentRequest);
						}
					}
					// Progress is handled only when a percentage is present (not NaN) and a
					// ScheduleProgressUpdated delegate is set. scheduleProgressError keeps the
					// last message, while the details collect every error returned.
					if (!double.IsNaN(costItemData.PercentComplete) && ScheduleProgressUpdated != null)
					{
						if (!job.IsJobTrackingActive)
						{
							scheduleProgressError = string.Format(UIContent.WarningScheduleProgressJobTrackingNotActive, (object)schedule, (object)job.ReadableCode);
						}
						else if (job.IsTrackingByAccount)
						{
							scheduleProgressError = string.Format(UIContent.WarningScheduleProgressJobTrackingByAccount, (object)schedule, (object)job.ReadableCode);
						}
						else
						{
							string progressError = ScheduleProgressUpdated(job, schedule, costItem, costItemData.PercentComplete);
							if (progressError != null)
							{
								scheduleProgressError = string.Format(UIContent.WarningScheduleProgressJobTrackingRules, (object)schedule, (object)job.ReadableCode);
								scheduleProgressErrorDetails.AppendLine(progressError);
							}
						}
					}
					// After the column changes, each item asks for its employment period values to
					// be recalculated; a true result from any item sets periodQuantityChanged for
					// the closing warning.
					string formatString = "Schedule Update - Resource Period Values";
					string formattedLogEntry = BusinessObjectFactory.ConstructFormattedLogEntry(GetFactory().ToString(), costItem.ToString(), formatString, (object)null, (object)null, (string)null);
					IRequest workRequest = BusinessObjectFactory.GetWorkRequest(new Job[1]
					{
						job
					}, (object)costItem, "UpdateEmploymentPeriodDerivedValues", false, true, costItem.Factory.IsLocalOnly, false, formattedLogEntry, null, new object[0]);
					periodQuantityChanged |= (bool)BusinessObjectRequestManager.SendRequestCommon(workRequest, null, null);
				}
				// Relations are synchronised only for jobs whose relations come from Drarotro.
				// Relations not matched by RelationshipObjectId are deleted afterwards.
				if (job.IsScheduleRelations && job.IsScheduleRelationsFromDrarotro && costItemRelationDataList != null && costItemRelationDataList.Count > 0)
				{
					using (new BatchHelper(job, (BusinessObjectFactory)ScheduleRelationFactory.GetFactory(), (BusinessObjectFactory)ScheduleRelationComponentFactory.GetFactory()))
					{
						// Starts from every existing relation of the job; each matched relation is
						// removed from this list, so what remains at the end is deleted.
						ArrayList businessObjects = ScheduleRelationFactory.GetFactory().GetBusinessObjects(job);
						foreach (CostItemScheduleRelationData costItemScheduleRelationData in costItemRelationDataList)
						{
							CostItem predecessor = mInstance.GetCostItem(job, costItemScheduleRelationData.PredecessorUID);
							CostItem successor = mInstance.GetCostItem(job, costItemScheduleRelationData.SuccessorUID);
							// Steps the progress bar before the null check so rows with a missing
							// predecessor or successor are still counted.
							ProgressBarDialog.Instance.Step((predecessor == null) ? string.Empty : predecessor.WbsCode);
							if (predecessor == null || successor == null)
							{
								continue;
							}
							ScheduleRelation scheduleRelation = (ScheduleRelation)ScheduleRelationFactory.GetFactory().GetBusinessObject(job, "DrarotroRelationshipObjectId", costItemScheduleRelationData.RelationshipObjectId);
							if (scheduleRelation == null)
							{
								// A new relation stores the incoming RelationshipObjectId so a
								// later run finds it by that id instead of creating a duplicate.
								scheduleRelation = ScheduleRelationFactory.GetFactory().CreateScheduleRelation(job, predecessor, successor);
								scheduleRelation.DrarotroRelationshipObjectId = costItemScheduleRelationData.RelationshipObjectId;
							}
							else
							{
								scheduleRelation.UpdateRelation(costItemScheduleRelationData.PredecessorUID, costItemScheduleRelationData.SuccessorUID);
								int result = businessObjects.BinarySearch(scheduleRelation);
								if (result > -1)
								{
									businessObjects.RemoveAt(result);
								}
							}
							// Type and lag are copied for both new and matched relations.
							scheduleRelation.RelationTypeID = costItemScheduleRelationData.RelationType;
							scheduleRelation.Lag = costItemScheduleRelationData.Lag;
						}
						foreach (object unmatchedRelation in businessObjects)
						{
							((ScheduleRelation)unmatchedRelation).Delete();
						}
					}
				}
				ProgressBarDialog.Instance.Step(UIContent.CostItemFactoryProgressStepRecalculating);
				// Batches close in the reverse order of opening, so employment recalculation
				// finishes before the progress batches end.
				if (!isTrackingChanges)
				{
					EmploymentFactory.GetFactory().EndBatchOperation(job);
				}
				BusinessObjectManager.Instance.GetFactory("ProgressItemDetails").EndBatchOperation(job);
				BusinessObjectManager.Instance.GetFactory("ProgressItems").EndBatchOperation(job);
			}
			finally
			{
				BusinessObjectRequestProcessor.TrackChangesFromBusinessObjectThread = false;
			}
			ProgressBarDialog.Instance.WorkCompleted();
			// Because | binds tighter than &&, the dialog is posted when interaction is allowed
			// and either a progress error exists or a period quantity changed.
			if (UIHelper.IsUserInteractionAllowed && scheduleProgressError != null | periodQuantityChanged)
			{
				GuiThreadInvoker.BeginInvoke(new Action<string, string, bool>(ShowScheduleWarnings), new object[3]
				{
					scheduleProgressError,
					scheduleProgressErrorDetails.ToString(),
					periodQuantityChanged
				});
			}
		}

		/// <summary>
		/// Runs on the GUI thread. The error dialog gets the collected details only when there are
		/// some, and the period-quantity notice follows when flagged.
		/// </summary>
		private static void ShowScheduleWarnings(string scheduleProgressError, string scheduleProgressErrorDetails, bool periodQuantityChanged)
		{
			if (scheduleProgressError != null)
			{
				ErrorHandler.Instance.ShowError(UIContent.Attention, scheduleProgressError, (scheduleProgressErrorDetails.Length != 0) ? scheduleProgressErrorDetails.ToString() : null);
			}
			if (!periodQuantityChanged)
			{
				return;
			}
			using (HDYesNoForm hDYesNoForm = new HDYesNoForm((ConfirmationOptions)8, (ConfirmationCode)8, "\r\n" + UIContent.ScheduleUpdatePeriodQuantityWarning))
			{
				hDYesNoForm.TopMost = true;
				hDYesNoForm.Width = 460;
				hDYesNoForm.ShowDialog();
			}
		}

		/// <summary>
		/// Must run on the business-object thread. The data table holds "WBS" and "Activity" maps
		/// from code to row, where row[0] is the int id, row[1] the parent WBS code, row[2] the
		/// parent UID and row[3] the description. Activity rows also carry row[4] as a double.
		/// </summary>
		public Hashtable CreateCostItemsFromScheduleWork(Job job, string schedule, Hashtable data)
		{
			if (!BusinessObjectRequestProcessor.IsBusinessObjectThread)
			{
				throw new InvalidOperationException();
			}
			bool succeeded = false;
			Dictionary<string, object[]> wbsData = (Dictionary<string, object[]>)data["WBS"];
			Dictionary<string, object[]> activityData = (Dictionary<string, object[]>)data["Activity"];
			Dictionary<int, Guid> costItemUidByWbsId = new Dictionary<int, Guid>();
			Dictionary<int, Guid> costItemUidByActivityId = new Dictionary<int, Guid>();
			// The job factory's importing flag is saved here and restored in the finally block,
			// whatever the outcome.
			bool isImporting = JobFactory.GetFactory().IsImporting;
			try
			{
				JobFactory.GetFactory().IsImporting = true;
				CostItemFactory.GetFactory().BeginBatchOperation(job);
				List<string> topLevelCodes = new List<string>();
				List<string> childActivityCodes = new List<string>();
				// WBS codes and activities without a parent code are created first; activities
				// with a parent code follow, after every WBS item exists to be found in
				// costItemByWbsCode.
				topLevelCodes.AddRange(wbsData.Keys);
				foreach (KeyValuePair<string, object[]> activity in activityData)
				{
					string parentWbsCode = (string)activity.Value[1];
					if (parentWbsCode == null || string.Empty.Equals(parentWbsCode))
					{
						topLevelCodes.Add(activity.Key);
					}
					else
					{
						childActivityCodes.Add(activity.Key);
					}
				}
				// Sorting puts a prefix code before its longer forms, e.g. "1" before "1.1" before
				// "1.1.2", so a parent WBS item is created before its children look it up by code.
				topLevelCodes.Sort();
				childActivityCodes.Sort();
				Dictionary<string, CostItem> costItemByWbsCode = new Dictionary<string, CostItem>();
				foreach (string code in topLevelCodes)
				{
					CreateCostItemFromSchedule(job, schedule, code, false, wbsData, activityData, costItemByWbsCode, costItemUidByWbsId, costItemUidByActivityId);
				}
				foreach (string code in childActivityCodes)
				{
					CreateCostItemFromSchedule(job, schedule, code, true, wbsData, activityData, costItemByWbsCode, costItemUidByWbsId, costItemUidByActivityId);
				}
				succeeded = true;
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				throw new BusinessObjectException(ex.Message);
			}
			finally
			{
				CostItemFactory.GetFactory().EndBatchOperation(job);
				JobFactory.GetFactory().IsImporting = isImporting;
			}
			// A second batch runs only after the creation batch has closed, and it sets plug days
			// on schedule leaves created or reused for an activity.
			if (succeeded)
			{
				try
				{
					CostItemFactory.GetFactory().BeginBatchOperation(job);
					foreach (object[] activityRow in activityData.Values)
					{
						if (!costItemUidByActivityId.TryGetValue((int)activityRow[0], out Guid costItemUid))
						{
							continue;
						}
						CostItem costItem = GetFactory().GetCostItem(job, costItemUid);
						if (costItem != null && costItem.IsScheduleLeaf)
						{
							double schedulePlugDays = (double)activityRow[4];
							costItem.SchedulePlugDays = true;
							// The activity value is divided by hours per shift and then by shifts
							// per day, e.g. 80 / 8 / 1 = 10.
							costItem.PlugDays = schedulePlugDays / costItem.HoursPerShift / costItem.ShiftsPerDay;
						}
					}
				}
				catch (Exception ex2)
				{
					succeeded = false;
					LogManager.Log(ex2);
					throw new BusinessObjectException(ex2.Message);
				}
				finally
				{
					GetFactory().EndBatchOperation(job);
				}
			}
			// On success the caller gets both id-to-UID maps under the keys "costItemUidByWbsId"
			// and "costItemUidByActivityId".
			Hashtable hashtable = null;
			if (succeeded)
			{
				hashtable = new Hashtable();
				hashtable["costItemUidByWbsId"] = costItemUidByWbsId;
				hashtable["costItemUidByActivityId"] = costItemUidByActivityId;
			}
			return hashtable;
		}

		/// <summary>
		/// Creates or reuses the cost item for one WBS or activity code and records its UID in the
		/// matching id map. WBS items are also added to costItemByWbsCode so that later rows can
		/// use them as parents.
		/// </summary>
		private static void CreateCostItemFromSchedule(Job job, string schedule, string code, bool isChildActivity, Dictionary<string, object[]> wbsData, Dictionary<string, object[]> activityData, Dictionary<string, CostItem> costItemByWbsCode, Dictionary<int, Guid> costItemUidByWbsId, Dictionary<int, Guid> costItemUidByActivityId)
		{
			string predefinedUnknownCategoryWbsCode = "99999";
			int id = 0;
			string parentWbsCode = null;
			Guid parentUid = Guid.Empty;
			string description = null;
			CostItem costItem = null;
			CostItem parentCostItem = null;
			if (!isChildActivity && wbsData.TryGetValue(code, out object[] row))
			{
				id = (int)row[0];
				if (!costItemUidByWbsId.ContainsKey(id))
				{
					parentWbsCode = (string)row[1];
					parentUid = (Guid)row[2];
					description = (string)row[3];
					// The item code drops the parent prefix and its dot, e.g. code "1.2.3" under
					// parent "1.2" becomes "3"; without a parent code the whole code is kept.
					string itemCode = (parentWbsCode == null || string.Empty.Equals(parentWbsCode)) ? code : code.Substring(parentWbsCode.Length + 1);
					// The parent is found by UID first. If that fails, the code map built during
					// this run is tried, so parents created earlier in the same import are found.
					if (!Guid.Empty.Equals(parentUid))
					{
						parentCostItem = GetFactory().GetCostItem(job, parentUid);
					}
					if (parentCostItem == null && parentWbsCode != null && !string.Empty.Equals(parentWbsCode))
					{
						costItemByWbsCode.TryGetValue(parentWbsCode, out parentCostItem);
					}
					if (parentCostItem != null)
					{
						// A parent that refuses subordinates ends the call with nothing recorded,
						// so the row is absent from both id maps.
						if (!parentCostItem.CanInsertSubordinate)
						{
							return;
						}
						// The requested WBS code is nested under the parent, e.g. parent "3.2"
						// gives "3.2.99999"; an existing item at that code is reused as is and
						// none of its fields are changed.
						predefinedUnknownCategoryWbsCode = $"{parentCostItem.WbsCode}.{predefinedUnknownCategoryWbsCode}";
					}
					if (predefinedUnknownCategoryWbsCode != "99999")
					{
						costItem = GetFactory().GetCostItem(job, predefinedUnknownCategoryWbsCode);
					}
					// Without a parent the literal code "99999" is passed straight to
					// CreateCostItem with no lookup first. A newly created item gets a take-off
					// quantity of 1 and the schedule as its data source, and it is flagged as
					// scheduled.
					if (costItem == null)
					{
						costItem = GetFactory().CreateCostItem(job, predefinedUnknownCategoryWbsCode);
						costItem.TakeOffQuantity = new Quantity(costItem, 1.0, (ViewDependentValueType)0);
						costItem.DataSource = schedule;
						costItem.Description = description;
						costItem.Code = itemCode;
						costItem.IsScheduleWbsByUser = true;
						costItem.ScheduleID = itemCode;
						costItem.IsScheduled = true;
					}
					// Dictionary.Add throws on a repeated id or code, which the caller turns into
					// a BusinessObjectException.
					costItemUidByWbsId.Add(id, costItem.UID);
					costItemByWbsCode.Add(code, costItem);
					return;
				}
			}
			// Activity rows keep their full code as Code and ScheduleID and are recorded only in
			// the activity map, so no later row resolves one as its parent by code.
			activityData.TryGetValue(code, out row);
			id = (int)row[0];
			parentWbsCode = (string)row[1];
			parentUid = (Guid)row[2];
			description = (string)row[3];
			if (!Guid.Empty.Equals(parentUid))
			{
				parentCostItem = GetFactory().GetCostItem(job, parentUid);
			}
			if (parentCostItem == null && parentWbsCode != null && !string.Empty.Equals(parentWbsCode))
			{
				costItemByWbsCode.TryGetValue(parentWbsCode, out parentCostItem);
			}
			if (parentCostItem != null)
			{
				if (!parentCostItem.CanInsertSubordinate)
				{
					return;
				}
				predefinedUnknownCategoryWbsCode = $"{parentCostItem.WbsCode}.{predefinedUnknownCategoryWbsCode}";
			}
			if (predefinedUnknownCategoryWbsCode != "99999")
			{
				costItem = GetFactory().GetCostItem(job, predefinedUnknownCategoryWbsCode);
			}
			if (costItem == null)
			{
				costItem = GetFactory().CreateCostItem(job, predefinedUnknownCategoryWbsCode);
				costItem.TakeOffQuantity = new Quantity(costItem, 1.0, (ViewDependentValueType)0);
				costItem.DataSource = schedule;
				costItem.Description = description;
				costItem.Code = code;
				costItem.ScheduleID = code;
				costItem.IsScheduled = true;
			}
			costItemUidByActivityId.Add(id, costItem.UID);
		}

		/// <summary>
		/// A drag between cost items is not a default move when one is an assembly component and
		/// the other is not, or when both are components of different assemblies; other cases defer
		/// to the base rule.
		/// </summary>
		public override bool IsDefaultDragMove(BusinessObject source, BusinessObject dest)
		{
			if (source is CostItem sourceItem && dest is CostItem destItem)
			{
				if (sourceItem.IsCostItemAssemblyComponent != destItem.IsCostItemAssemblyComponent)
				{
					return false;
				}
				if (sourceItem.IsCostItemAssemblyComponent && destItem.IsCostItemAssemblyComponent && sourceItem.CostItemAssemblyUID != destItem.CostItemAssemblyUID)
				{
					return false;
				}
			}
			return base.IsDefaultDragMove(source, dest);
		}

		public override bool UseArrayListInGetAllowedInsertAction => true;

		/// <summary>
		/// Applies only to two distinct cost items. Siblings in one job use insert when the job
		/// keeps its CBS structure down to the target's level, or, for a move, when the source is
		/// an allocation distribution or is allocation-enabled onto a non-root level. A predefined
		/// item on either side, with a target that is not a job item, forces insert.
		/// </summary>
		public override bool UseInsertWhenDragDrop(BusinessObject sourceObj, BusinessObject destObj, bool isCopy)
		{
			bool result = false;
			if (sourceObj is CostItem sourceItem)
			{
				if (destObj is CostItem destItem && sourceItem != destItem)
				{
					if (sourceItem.Parent == destItem.Parent && sourceItem.JobAttachedTo == destItem.JobAttachedTo)
					{
						result = ((destItem.JobAttachedTo.IsMaintainingCBSStructure && destItem.Level <= destItem.JobAttachedTo.MaintainCBSLevel) || (!isCopy && sourceItem.IsAllocationDistribution) || (!isCopy && sourceItem.IsAllocationEnabled && destItem.Level > 0));
					}
					if ((sourceItem.IsPredefined || destItem.IsPredefined) && !destItem.IsJobItem)
					{
						result = true;
					}
				}
			}
			return result;
		}

		public override bool UseInsertWhenPaste(ArrayList clipboardObjects, BusinessObject destObj, bool isCopy)
		{
			// True as soon as any cost item on the clipboard would use insert on a drag-drop;
			// other clipboard objects are ignored.
			return clipboardObjects.OfType<CostItem>().Any((CostItem ci) => UseInsertWhenDragDrop(ci, destObj, isCopy));
		}

		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object sourceArrayList, object dest)
		{
			return GetAllowedInsertAction(job, sourceArrayList, dest, isCopy: false);
		}

		/// <summary>
		/// A null target means the job's root cost item. The flags stay 0 when the target is not a
		/// cost item, or when it accepts resources and any source is a resource or resource
		/// assembly from another job or an employment with a parent.
		/// </summary>
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object sourceArrayList, object dest, bool isCopy)
		{
			BusinessObjectFactory.InsertActionFlags insertActionFlags = 0;
			if (dest == null)
			{
				dest = GetRootCostItem(job);
			}
			if (dest is CostItem destItem && (!destItem.CanInsertResource || !((ArrayList)sourceArrayList).OfType<BusinessObject>().Any((BusinessObject bo) =>
			{
				bool isFromJob = bo.JobAttachedTo == job;
				if (bo is Resource && !isFromJob)
				{
					return true;
				}
				if (bo is ResourceAssembly && !isFromJob)
				{
					return true;
				}
				if (bo is Employment && ((Employment)bo).ParentUID != Guid.Empty)
				{
					return true;
				}
				return false;
			})))
			{
				bool allowMove = false;
				bool allowCopy = false;
				// allowMove and allowCopy are not reset per item, so the final move/copy flag
				// reflects their state after the last item examined or the item that broke the
				// loop.
				foreach (object item in (ArrayList)sourceArrayList)
				{
					bool isSameJob = item is BusinessObject && ((BusinessObject)item).JobAttachedTo == job;
					// The first non-cost-item source decides the result and ends the loop:
					// same-job resources and assemblies give flag value 1, a top-level employment
					// gives 4, anything else leaves the flags unchanged.
					if (!(item is CostItem sourceItem))
					{
						if (!destItem.CanInsertResource)
						{
							break;
						}
						if (item is Resource && isSameJob)
						{
							insertActionFlags = (BusinessObjectFactory.InsertActionFlags)1;
							break;
						}
						if (item is ResourceAssembly && isSameJob)
						{
							insertActionFlags = (BusinessObjectFactory.InsertActionFlags)1;
							break;
						}
						if (item is Employment && ((Employment)item).ParentUID == Guid.Empty)
						{
							insertActionFlags = (BusinessObjectFactory.InsertActionFlags)4;
							break;
						}
						break;
					}
					// A root cost item cannot be dropped, and scanning stops with whatever was
					// gathered so far.
					if (sourceItem.Parent == null)
					{
						break;
					}
					if (!sourceItem.IsPredefined && job.IsMaintainingCBSStructure)
					{
						if (!isSameJob)
						{
							allowMove = true;
						}
						else if (sourceItem.Level <= job.MaintainCBSLevel)
						{
							// Items at or above the maintained CBS level may only be reordered
							// among siblings. Because | binds before &&, a copy is allowed even
							// onto the source's next sibling, while a move there is not; e.g.
							// moving item 2 onto item 3 directly after it is a no-op and is
							// refused.
							if (destItem != sourceItem && sourceItem.Parent == destItem.Parent && !((object)destItem == (object)sourceItem.Next) | isCopy)
							{
								allowMove = true;
								insertActionFlags |= (BusinessObjectFactory.InsertActionFlags)8;
							}
						}
						else if (sourceItem.Level > job.MaintainCBSLevel && destItem.Level >= job.MaintainCBSLevel && (!destItem.IsPredefined || destItem.Parent == null))
						{
							if (!sourceItem.IsParentOf(destItem) && destItem != sourceItem)
							{
								allowMove = true;
							}
							else
							{
								allowCopy = true;
							}
							if (!((object)destItem == (object)sourceItem.Next) | isCopy && destItem.Level > job.MaintainCBSLevel)
							{
								insertActionFlags |= (BusinessObjectFactory.InsertActionFlags)8;
							}
						}
					}
					else
					{
						bool canInsert;
						if (sourceItem.IsPredefined)
						{
							if (sourceItem == destItem || destItem.Level > 1)
							{
								canInsert = false;
							}
							else if (isSameJob)
							{
								canInsert = true;
							}
							else
							{
								// A predefined item from another job needs its dependent-item
								// rules to allow creation, and most paths also require that the
								// job has no item with the same predefined id yet.
								bool isCustomDependent = IsCustomDependentCostItem(sourceItem);
								bool isPredefinedDependent = IsPredefinedDependentCostItem(sourceItem);
								canInsert = ((!isCustomDependent && !isPredefinedDependent) ? (!sourceItem.IsPredefined || GetCostItemFromPredefinedId(job, (CostItem.PredefinedItemIds)sourceItem.PredefinedID) == null) : ((isCustomDependent && CanCreateCustomDependentCostItem(job)) || (isPredefinedDependent && CanCreatePredefinedDependentCostItem(job) && GetCostItemFromPredefinedId(job, (CostItem.PredefinedItemIds)sourceItem.PredefinedID) == null)));
							}
						}
						else
						{
							canInsert = !destItem.IsPredefinedOnTop;
						}
						if (canInsert)
						{
							if (!sourceItem.IsParentOf(destItem) && destItem != sourceItem)
							{
								allowMove = true;
							}
							else
							{
								allowCopy = true;
							}
							// Flag 8 is what GetActionPrompt reads as inserting before the target;
							// it is set for copies and for moves onto a non-job target that is not
							// already the source's next sibling.
							if (isCopy || (!destItem.IsJobItem && (object)destItem != sourceItem.Next))
							{
								insertActionFlags |= (BusinessObjectFactory.InsertActionFlags)8;
							}
						}
						else
						{
							allowMove = false;
							allowCopy = false;
							break;
						}
					}
					// Allocation distributions and assembly employments cannot receive dropped
					// cost items at all.
					if (destItem.IsAllocationDistribution || destItem.IsCostItemAssemblyEmployment)
					{
						allowMove = false;
						allowCopy = false;
						break;
					}
					// Each check below downgrades a move to a copy when moving would break an
					// assembly or allocation link; the first two also stop scanning further items.
					if (allowMove && sourceItem.IsCostItemAssemblyComponent && sourceItem.CostItemAssemblyUID != destItem.CostItemAssemblyUID)
					{
						allowCopy = true;
						allowMove = false;
						break;
					}
					if (allowMove && !sourceItem.IsCostItemAssemblyComponent && destItem.IsCostItemAssemblyComponent)
					{
						allowCopy = true;
						allowMove = false;
						break;
					}
					if (allowMove && sourceItem.IsCostItemAssemblyEmployment && ((CostItem)sourceItem.Parent).IsCostItemAssemblyEmployment)
					{
						allowCopy = true;
						allowMove = false;
					}
					if (allowMove && sourceItem.HasAllocationTargetsRecursive && destItem.IsAllocationEnabledRecursive)
					{
						allowCopy = true;
						allowMove = false;
					}
					if (allowMove && sourceItem.IsAllocationEnabled && destItem.Level > 1)
					{
						allowCopy = true;
						allowMove = false;
					}
					if (!allowMove || !sourceItem.IsAllocationDistribution)
					{
						continue;
					}
					// An allocation distribution may only move, as a root distribution, onto its
					// allocation target or one of its children; onto the target itself flag 8 is
					// cleared so the drop goes beneath it.
					allowCopy = true;
					allowMove = false;
					if (destItem != sourceItem && sourceItem.IsRootAllocationDistribution)
					{
						if (destItem.UID == sourceItem.AllocationTargetCostItemUID)
						{
							allowMove = true;
							insertActionFlags &= ~(BusinessObjectFactory.InsertActionFlags)8;
						}
						else if (destItem.ParentUID == sourceItem.AllocationTargetCostItemUID && (object)destItem != (object)sourceItem.Next)
						{
							allowMove = true;
						}
					}
					if (allowMove)
					{
						allowCopy = false;
					}
				}
				// Flag 4 (read as a move by GetInsertActionVerb) is set only when moving is
				// allowed without copying; otherwise flag 2 is set if copying is allowed.
				if (allowMove && !allowCopy)
				{
					insertActionFlags |= (BusinessObjectFactory.InsertActionFlags)4;
				}
				else if (allowCopy)
				{
					insertActionFlags |= (BusinessObjectFactory.InsertActionFlags)2;
				}
			}
			return insertActionFlags;
		}

		private string GetInsertActionVerb(BusinessObjectFactory.InsertActionFlags action)
		{
			// Flag 4 selects the moved wording; every other combination reads as copied.
			if (!DragDropHelper.IsActionActive((BusinessObjectFactory.InsertActionFlags)4, action))
			{
				return UIContent.VerbCopied;
			}
			return UIContent.VerbMoved;
		}

		public string GetActionPrompt(CostItem ci, CostItem parentCostItem, BusinessObjectFactory.InsertActionFlags action, bool subordinate)
		{
			bool before;
			return GetActionPrompt(ci, parentCostItem, action, subordinate, out before);
		}

		/// <summary>
		/// before reports whether flag 8 is set. Within one job, or when the target's job does not
		/// keep its CBS structure, the prompt names the WBS column and target code, using the
		/// insert-before text unless it is a subordinate drop without flag 8. Otherwise the
		/// insert-on-job text is used.
		/// </summary>
		public string GetActionPrompt(CostItem ci, CostItem parentCostItem, BusinessObjectFactory.InsertActionFlags action, bool subordinate, out bool before)
		{
			string result = null;
			before = DragDropHelper.IsActionActive((BusinessObjectFactory.InsertActionFlags)8, action);
			string insertActionVerb = GetInsertActionVerb(action);
			if (ci.JobAttachedTo == parentCostItem.JobAttachedTo || !parentCostItem.JobAttachedTo.IsMaintainingCBSStructure)
			{
				string cleanCaption = GetColumnInfo("WbsCode").CleanCaption;
				if (before)
				{
					result = string.Format(UIContent.CostItemFactoryPromptInsertBeforeCostItem, (object)insertActionVerb, (object)cleanCaption, (object)parentCostItem.ReadableWbsCode);
				}
				else if (!subordinate || DragDropHelper.IsActionActive((BusinessObjectFactory.InsertActionFlags)8, action))
				{
					result = string.Format(UIContent.CostItemFactoryPromptInsertBeforeCostItem, (object)insertActionVerb, (object)cleanCaption, (object)parentCostItem.ReadableWbsCode);
				}
				else
				{
					result = string.Format(UIContent.CostItemFactoryPromptInsertAsSubordinateCostItem, (object)insertActionVerb, (object)cleanCaption, (object)parentCostItem.ReadableWbsCode);
				}
			}
			else
			{
				result = string.Format(UIContent.CostItemFactoryPromptInsertOnJob, (object)insertActionVerb, (object)parentCostItem.ReadableWbsCode);
			}
			return result.ToString();
		}

		/// <summary>
		/// The adjust-quantity, pay-rule and default-property questions each insert the same moved
		/// or copied verb into their own message.
		/// </summary>
		public string GetAdjustQuantityQuestion(BusinessObjectFactory.InsertActionFlags action)
		{
			return string.Format(UIContent.AdjustQuantities, (object)GetInsertActionVerb(action));
		}

		public string GetAdjustPayRulesQuestion(BusinessObjectFactory.InsertActionFlags action)
		{
			return string.Format(UIContent.AdjustPayRules, (object)GetInsertActionVerb(action));
		}

		public string GetAdjustDefaultPropertiesQuestion(BusinessObjectFactory.InsertActionFlags action)
		{
			return string.Format(UIContent.AdjustDefaultProperties, (object)GetInsertActionVerb(action));
		}
	}
}
