/*
 * Supports three cost item operations. Merging builds notes on how a subordinate cost item differs
 * from its parent, and sums employment quantities and pay hours per (assembly UID, resource UID)
 * key. Exploding turns resource assembly employments into stand-alone members and can be undone.
 * Splitting divides one checked cost item into parts or by cost type. The Request and Prompt
 * methods build a log text and pass the name of a work method and its arguments to RequestWork.
 * For employments, SaveEmploymentPayHoursQuantities records the first value for each key.
 * CombineEmploymentPayHoursQuantities later reads that value back, so Save must have run for a key
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using WbsFactory = TalvoNix.DataFoundationServices.WbsFactory;

namespace TalvoNix.CostItemServices
{
	public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
	{
		/// <summary>
		/// Builds the note text kept for a subordinate cost item being merged into costItem.
		/// Awardee, production driver, pay rule and man-hour factor sections come first. When
		/// info.AppendNotes is false, only those are returned. Otherwise it adds columns that
		/// differ, the sub's own notes and WBS detail differences.
		/// </summary>
		private StringBuilder EvaluateSubordinateAttributes(Job job, CostItem costItem, CostItem sub, MergeCostItemInfo info, IEnumerable<WbsDetailAssignment> parentWbsDetailAssignments, List<string> columnFieldsToCompare, List<string> payRules, List<string> manHourFactors)
		{
			StringBuilder notes = new StringBuilder();
			string name;

			if (sub.IsAwarded && info.MergeAwardees)
			{
				// A null awardee is written as the missing-awardee text, so the line is never
				// blank.
				name = sub.Awardee != null ? sub.Awardee : UIContent.MissingCostItemAwardee;
				notes.AppendLine(UIContent.QuoteAwardee + ": " + name);
				// The amount is the sub's immediate cost at index 0, formatted in the parent's
				// currency with cost summary precision.
				string amountStr = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Number,
					costItem.Currency, sub.GetImmediateCost(0));
				notes.AppendLine(UIContent.QuoteAmount + ": " + amountStr);
			}

			if (info.CopyProduction && !info.HasSameProductionDriver)
			{
				// The enum member name of the sub's driver is also used as the column name whose
				// value is read on the next lines.
				name = Enum.GetName(typeof(CostItem.ProductionDrivers), sub.ProductionDriver);
				notes.AppendLine(UIContent.ProductionDriver + ": " + name);
				object colValue = sub.GetColumnValue(name);
				notes.AppendLine(UIContent.ProductionDriverValue + ": " + colValue);
			}

			// Each pay rule column is written as its clean caption and the sub's value, but only
			// when employment cost drivers are being changed to fixed.
			if (info.ChangeEmploymentCostDriverToFixed && payRules != null)
			{
				foreach (string payRule in payRules)
				{
					ColumnInfo columnInfo = GetColumnInfo(payRule);
					String s = columnInfo.CleanCaption;
					object o = sub.GetColumnValue(payRule);
					notes.AppendLine(string.Format("{0}: {1}", s, o));
				}
			}

			// Man-hour factor values are written only when they are not copied, so the sub's
			// values still appear in the notes.
			if (!info.CopyManHourFactors && manHourFactors != null)
			{
				foreach (string manHourFactor in manHourFactors)
				{
					ColumnInfo columnInfo = GetColumnInfo(manHourFactor);
					string s = columnInfo.CleanCaption;
					object o = sub.GetColumnValue(manHourFactor);
					notes.AppendLine(string.Format("{0}: {1}", s, o));
				}
			}

			// Column differences, the sub's notes and WBS differences are recorded only when notes
			// are to be appended.
			if (!info.AppendNotes)
			{
				return notes;
			}

			foreach (string columnName in columnFieldsToCompare)
			{
				bool different = IsDifferent(costItem, sub, columnName, false);
				if (!different)
				{
					continue;
				}
				if (columnName == "PayItemUID")
				{
					// A null PayItem gives the caption followed by empty text, because
					// concatenating null in C# yields an empty string.
					notes.AppendLine(GetColumnInfo(columnName).CleanCaption + ": " +
						sub.PayItem?.PositionCode);
				}
				else if (columnName == "CostSegmentUID")
				{
					notes.AppendLine(GetColumnInfo(columnName).CleanCaption + ": " +
						sub.CostSegment.Description);
				}
				else if (columnName == "QuoteGroupUID")
				{
					notes.AppendLine(GetColumnInfo(columnName).CleanCaption + ": " +
						sub.QuoteGroup?.Description);
				}
				else if (columnName == "DefaultAccountUID")
				{
					notes.AppendLine(GetColumnInfo(columnName).CleanCaption + ": " +
						sub.DefaultAccount?.Description);
				}
				else if (columnName.StartsWith("UserTag"))
				{
					// User tag columns hold a Guid that is looked up among the job's tags. An
					// unknown tag leaves only the caption and separator.
					Guid userTagGuid = sub.GetColumnGuid(columnName);
					UserTag userTag = UserTagFactory.GetFactory().GetUserTag(job, userTagGuid);
					notes.AppendLine(GetColumnInfo(columnName).CleanCaption + ": " + userTag?.Description);
					continue;
				}
				else
				{
					// All other differing columns are written as the sub's raw value through
					// ToString, or as empty text when the value is null.
					notes.AppendLine(GetColumnInfo(columnName).CleanCaption + ": " +
						sub.GetColumnValue(columnName)?.ToString());
				}
			}

			if (sub.Notes != null)
			{
				notes.AppendLine(UIContent.MergeCostItem_Notes);
				notes.AppendLine(sub.Notes);
			}

			// WBS differences are found in two passes, first over the parent's assignments and
			// then over those found only on the sub.
			IEnumerable<WbsDetailAssignment> subWbsDetailAssignments = sub.GetWbsDetailAssignments();
			List<Wbs> processedWbs = new List<Wbs>();

			foreach (WbsDetailAssignment wda in parentWbsDetailAssignments)
			{
				Guid parentWbsGuid = wda.WbsUID;
				// Takes the sub's assignment for the same WBS, if any.
				WbsDetailAssignment subWda = subWbsDetailAssignments.Where(x => x.WbsUID == parentWbsGuid)
					.OfType<WbsDetailAssignment>().FirstOrDefault();

				Wbs wbs = WbsFactory.GetFactory().GetWbs(job, parentWbsGuid);
				// A WBS with no detail on the sub is noted as blank. A WBS whose detail matches
				// the parent's writes nothing.
				if (subWda == null)
				{
					notes.AppendLine(UIContent.Wbs + " " + wbs.Code + ": " + UIContent.WbsBlank);
				}
				else if (wda.WbsDetailUID != subWda.WbsDetailUID)
				{
					WbsDetail wbsDetail = WbsDetailFactory.GetFactory().GetWbsDetail(job, subWda.WbsDetailUID);
					notes.AppendLine(UIContent.Wbs + " " + wbs.Code + ": " + wbsDetail.Code);
				}

				// Every parent WBS is recorded, even unchanged ones, so the second pass reports
				// only WBS the parent lacks.
				processedWbs.Add(wbs);
			}

			// Reports WBS assigned only on the sub, with the sub's detail code. Adding each WBS to
			// the list stops a repeat if the sub has it twice.
			foreach (WbsDetailAssignment subWda in subWbsDetailAssignments)
			{
				Wbs wbs = WbsFactory.GetFactory().GetWbs(job, subWda.WbsUID);
				if (processedWbs.Contains(wbs))
				{
					continue;
				}

				WbsDetail wbsDetail = WbsDetailFactory.GetFactory().GetWbsDetail(job, subWda.WbsDetailUID);
				notes.AppendLine(UIContent.Wbs + " " + wbs.Code + ": " + wbsDetail.Code);
				processedWbs.Add(wbs);
			}

			return notes;
		}

		/// <summary>
		/// Adds parent-level text to notes: the parent's own notes, the merge warning, and the
		/// un-award message when awarded items exist. Each is followed by a blank line. Null or
		/// empty text is skipped, since a null ?.Length compared with 0 is false.
		/// </summary>
		private void AddParentNotes(CostItem costItem, StringBuilder notes, MergeCostItemInfo info)
		{
			if (costItem.Notes?.Length > 0)
			{
				notes.AppendLine(costItem.Notes);
				notes.AppendLine();
			}
			if (info.Warning?.Length > 0)
			{
				notes.AppendLine(info.Warning);
				notes.AppendLine();
			}

			if (info.HasAwardedItems)
			{
				notes.AppendLine(UIContent.CostItemFactoryMergeUnAwardQuotes);
				notes.AppendLine();
			}
		}

		/// <summary>
		/// Returns the first employment in emp whose own (assembly, resource) key is already
		/// recorded. Duration employments check the duration dictionary and others check the
		/// quantity dictionary. Returns null when none match.
		/// </summary>
		private Employment GetEmploymentToCombine(List<Employment> emp, Employment employment, Dictionary<(Guid?, Guid), double> durationEmploymentQuantities, Dictionary<(Guid?, Guid), double[]> employmentQuantities)
		{
			return employment.CostDriver.IsDuration
				? emp
					.Where(x => durationEmploymentQuantities.TryGetValue((x.ResourceAssemblyUID, x.ResourceUID), out _))
					.FirstOrDefault()
				: emp.Where(x => employmentQuantities.TryGetValue((x.ResourceAssemblyUID, x.ResourceUID), out _))
					.FirstOrDefault();
		}

		/// <summary>
		/// Adds employment into the combined totals kept under employmentToCombine. Duration
		/// quantities are scaled by ratio, but non-duration quantities are not. A first combine
		/// seeds the total from the saved value. Example: saved 10, quantity 4, ratio 0.5 gives 10
		/// + 2 = 12.
		/// </summary>
		private void CombineEmploymentPayHoursQuantities(Employment employment, Employment employmentToCombine, Dictionary<(Guid?, Guid), double> durationEmploymentQuantities
			, Dictionary<(Guid?, Guid), double> durationEmploymentQtyLessWaste
			, Dictionary<(Guid?, Guid), double> fixedEmploymentPayHours
			, double ratio
			, Dictionary<(Guid?, Guid), double[]> employmentQuantities // Quantity, Quantity Less Waste
			, SortedDictionary<Employment, double> combinedDurationEmploymentsQty
			, SortedDictionary<Employment, double> combinedDurationEmploymentsQtyLessWaste
			, SortedDictionary<Employment, double> combinedDurationEmploymentsPH
			, SortedDictionary<Employment, double[]> combinedQuantityEmployments
			, bool changeEmploymentDriverToFixed)
		{
			if (employment.CostDriver.IsDuration)
			{
				if (combinedDurationEmploymentsQty.TryGetValue(employmentToCombine, out double currentValue))
				{
					combinedDurationEmploymentsQty[employmentToCombine] =
						currentValue + (employment.Quantity.StoredValue * ratio);

					// The less-waste total is updated only if an entry already exists. Man or
					// equipment count contributors do not create one when seeded.
					if (combinedDurationEmploymentsQtyLessWaste.TryGetValue(employmentToCombine, out double qtyLessWaste))
					{
						combinedDurationEmploymentsQtyLessWaste[employmentToCombine] =
							qtyLessWaste + (employment.QuantityLessWaste.StoredValue * ratio);
					}
				}
				else
				{
					// The saved value for employmentToCombine's key must exist in
					// durationEmploymentQuantities, or the indexer throws KeyNotFoundException.
					combinedDurationEmploymentsQty.Add(
					employmentToCombine,
					durationEmploymentQuantities[(employmentToCombine.ResourceAssemblyUID, employmentToCombine.ResourceUID)]
					+ (employment.Quantity.StoredValue * ratio));

					if (!employment.IsManOrEquipmentCountContributor)
					{
						combinedDurationEmploymentsQtyLessWaste.Add(
							employmentToCombine,
							durationEmploymentQtyLessWaste[(employmentToCombine.ResourceAssemblyUID, employmentToCombine.ResourceUID)]
							+ (employment.QuantityLessWaste.StoredValue * ratio));
					}
				}
			}
			else
			{
				// Quantity arrays hold the quantity at index 0 and the quantity less waste at
				// index 1. The array is changed in place, so the reassignment stores the same
				// reference.
				if (combinedQuantityEmployments.TryGetValue(employmentToCombine, out double[] quantities))
				{
					quantities[0] += employment.Quantity.StoredValue; // Update Quantity
					if (!employment.IsManOrEquipmentCountContributor)
					{
						quantities[1] += employment.QuantityLessWaste.StoredValue; // Update Quantity Less Waste
					}

					combinedQuantityEmployments[employmentToCombine] = quantities;
				}
				else
				{
					// get previous values & update with new quantities
					double[] quantitiesCopy = employmentQuantities[
						(employmentToCombine.ResourceAssemblyUID, employmentToCombine.ResourceUID)];

					// The array taken from employmentQuantities is the stored instance itself, so
					// these additions also change that dictionary's entry.
					quantitiesCopy[0] += employment.Quantity.StoredValue; // Update Quantity
					if (!employment.IsManOrEquipmentCountContributor)
					{
						quantitiesCopy[1] += employment.QuantityLessWaste.StoredValue; // Update Quantity Less Wastee
					}

					// add to the collection
					combinedQuantityEmployments.Add(employmentToCombine, quantitiesCopy);
				}
			}

			// Pay hours are summed for duration employments being changed to fixed, and for hourly
			// non-duration ones. These match the cases where Save records pay hours, so the seed
			// key is expected to be present.
			if ((changeEmploymentDriverToFixed && employment.CostDriver.IsDuration) ||
				(!employment.CostDriver.IsDuration && employment.IsHourly))
			{
				if (combinedDurationEmploymentsPH.TryGetValue(employmentToCombine, out double currentPayHours))
				{
					combinedDurationEmploymentsPH[employmentToCombine] = currentPayHours + employment.ActualPayHours;
				}
				else
				{
					combinedDurationEmploymentsPH.Add(
						employmentToCombine,
						fixedEmploymentPayHours[(employmentToCombine.ResourceAssemblyUID, employmentToCombine.ResourceUID)] + employment.ActualPayHours);
				}
			}
		}

		/// <summary>
		/// Records an employment's values the first time its (assembly, resource) key appears for
		/// its driver kind. Returns true when it recorded them, and false when the key is already
		/// there so the caller should combine instead. Duration quantities are scaled by ratio; for
		/// example, quantity 8 with ratio 0.25 stores 2.
		/// </summary>
		private bool SaveEmploymentPayHoursQuantities(Employment employment, Dictionary<(Guid?, Guid), double> durationEmploymentQuantities
			, Dictionary<(Guid?, Guid), double> durationEmploymentQtyLessWaste
			, Dictionary<(Guid?, Guid), double> fixedEmploymentPayHours
			, double ratio
			, Dictionary<(Guid?, Guid), double[]> employmentQuantities // Quantity, Quantity Less Wastee
			, bool changeEmploymentCostDriverToFixed)
		{
			if (employment.CostDriver.IsDuration)
			{
				if (!durationEmploymentQuantities.TryGetValue((employment.ResourceAssemblyUID, employment.ResourceUID), out _)) // if not present
				{
					durationEmploymentQuantities.Add(
						(employment.ResourceAssemblyUID, employment.ResourceUID),
						employment.Quantity.StoredValue * ratio);

					// Man or equipment count contributors get no duration less-waste entry.
					if (!employment.IsManOrEquipmentCountContributor) // if not present - add Duration Qty Less Waste
					{     
					    if (!durationEmploymentQtyLessWaste.TryGetValue((employment.ResourceAssemblyUID, employment.ResourceUID), out _))
						{
							durationEmploymentQtyLessWaste.Add(
							(employment.ResourceAssemblyUID, employment.ResourceUID),
							employment.QuantityLessWaste.StoredValue * ratio);
						}
					}

					// Pay hours are kept only when the duration driver is being changed to fixed,
					// and they are not scaled by ratio.
					if (changeEmploymentCostDriverToFixed)
					{
						fixedEmploymentPayHours.Add(
							(employment.ResourceAssemblyUID, employment.ResourceUID),
							employment.ActualPayHours);
					}

					return true;
				}
			}
			else if (!employment.CostDriver.IsDuration &&
				!employmentQuantities.TryGetValue((employment.ResourceAssemblyUID, employment.ResourceUID), out double[] _)) // if not present
				{	
					// Index 1 stays 0 for count contributors, because the less-waste value is only
					// set for the others.
					double[] quantities = new double[2]; // create new array of 2 size
					quantities[0] = employment.Quantity.StoredValue; // Quantity
					if (!employment.IsManOrEquipmentCountContributor)
					{
						quantities[1] = employment.QuantityLessWaste.StoredValue; // Quantity Less Waste
					}

					employmentQuantities.Add(
					(employment.ResourceAssemblyUID, employment.ResourceUID),
					quantities);

					// Pay hours are stored for hourly non-duration employments, which is what the
					// combine step reads for them.
					if (employment.IsHourly)
					{
						fixedEmploymentPayHours.Add(
							(employment.ResourceAssemblyUID, employment.ResourceUID),
							employment.ActualPayHours);
					}

					return true;
				}
			// Reached when the key is already recorded for the employment's driver kind.
			return false;
		}

		/// <summary>
		/// Explodes the given assembly employments through an undoable request. Descriptors are
		/// joined with ", " and the trailing separator is removed. This needs at least one
		/// employment, since Remove on an empty builder would use a negative index.
		/// </summary>
		public void RequestExplodeResourceAssembly(List<Employment> assemblies, Job job)
		{
			StringBuilder logContents = new StringBuilder();
			foreach (Employment emp in assemblies)
			{
				logContents.Append(ConstructLogDescriptor(emp)).Append(", ");
			}
			logContents.Remove(logContents.Length - 2, 2);

			string sourceData = ToString();
			string verb = "Explode Assembly Employment(s): ";
			string logDescription = ConstructFormattedLogEntry(sourceData, verb + logContents, null);

			// The selected employments go to MoveEmploymentsWork as a single ArrayList argument,
			// and the undo request it hands back is registered for the move request it undoes.
			IRequest request = (IRequest)RequestWork(new[] { job }, this, nameof(MoveEmploymentsWork), true, false, logDescription, new object[] { job, new ArrayList(assemblies) });
			// The undo request returned by the work method is registered only when a request came
			// back.
			if (request != null)
			{
				OnUndoCustomWorkRequest(job, ((IBusinessObjectRequestData)request.Data).UndoOfRequestUID, request);
			}
		}

		/// <summary>
		/// Returns the request that undoes the move: the assemblies are kept with their members as
		/// they stand before it.
		/// </summary>
		private IRequest MoveEmploymentsWork(Job job, ArrayList assemblies)
		{
			// Undelete data and member lists are captured before any change, so the undo can
			// delete the members and restore the assemblies as they were.
			ArrayList undeleteInfos = new ArrayList();
			ArrayList memberEmployments = new ArrayList();
			foreach (AssemblyEmployment assemblyEmployment in assemblies)
			{
				undeleteInfos.Add(assemblyEmployment.GetUndeleteInfo());
				memberEmployments.AddRange(assemblyEmployment.MemberEmployments);
			}

			// All employment changes inside this block go through one BatchHelper for the
			// employment factory.
			using (new BatchHelper(job, new BusinessObjectFactory[] { EmploymentFactory.GetFactory() }))
			{
				foreach(AssemblyEmployment assemblyEmployment in assemblies)
				{
					var costItem = assemblyEmployment.CostItem;
					foreach(ResourceEmployment memberEmployment in assemblyEmployment.MemberEmployments)
					{
						// Clearing the assembly and parent UIDs detaches each member before its
						// assembly is deleted.
						memberEmployment.ResourceAssemblyUID = Guid.Empty;
						memberEmployment.ParentUID = Guid.Empty;
					}
				}

				EmploymentFactory.GetFactory().DeleteBusinessObjects(job, assemblies);
			}

			// The undo request is only built here, not run. It is tied to the current request's
			// UID so the two can be matched.
			IRequest undoRequest = GetWorkRequest(new[] { job }, this, nameof(UndoMoveEmploymentsWork), false, true, IsLocalOnly, false,
				null, null, job, undeleteInfos, memberEmployments);
			((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = CurrentRequest.UID;
			return undoRequest;
		}

		/// <summary>
		/// Puts exploded assemblies back: the members standing alone are deleted and the assemblies
		/// are restored with their members.
		/// </summary>
		private void UndoMoveEmploymentsWork(Job job, ArrayList undeleteInfos, ArrayList memberEmployments)
		{
			using (new BatchHelper(job, new BusinessObjectFactory[] { EmploymentFactory.GetFactory() }))
			{
				// The members are deleted first. The assemblies and their members are then
				// restored through a local request using the saved undelete data.
				EmploymentFactory.GetFactory().DeleteBusinessObjects(job, memberEmployments);
				BusinessObjectRequestManager.RequestLocalWork(new[] { job }, EmploymentFactory.GetFactory(), false, "RestoreDeletedObjects", null, undeleteInfos);
			}
		}

		/// <summary>
		/// Allows a split only for exactly one cost item that is not predefined and has no
		/// allocation targets. No item in its subtree, itself included, may be a quote source,
		/// tracked, or a cost item assembly employment. The first failing check shows its message;
		/// a null or empty list returns false with no message.
		/// </summary>
		private bool CanSplitCostItems(ArrayList costItems)
		{
			if (costItems == null || costItems.Count == 0)
			{
				return false;
			}
			
			CostItem ci = (CostItem)costItems[0];

			if (costItems.Count > 1)
			{
				ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.CostItemFactoryWarningSplitMultiple, null);
				return false;
			}
			if (ci.IsPredefined)
			{
				ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.CostItemFactoryWarningSplitPredefined, null);
				return false;
			}
			if (ci.HasAllocationTargetsRecursive)
			{
				ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.CostItemAllocation_ErrorSplitTarget, null);
				return false;
			}

			ArrayList allChildCostItems = GetAllChildCostItems(ci, true, false);
			foreach (CostItem currentCostItem in allChildCostItems)
			{
				bool isAwarded            = currentCostItem.CostSource.IsQuote;
				bool isBeingTracked       = currentCostItem.IsBeingTracked;
				bool isCostItemAssEmp     = currentCostItem.IsCostItemAssemblyEmployment;

				if (isAwarded)
				{
					ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.CostItemFactoryWarningSplitAwarded, null);
					return false;
				}
				if (isBeingTracked)
				{
					ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.CostItemFactoryWarningSplitJobTracking, null);
					return false;
				}	
				if (isCostItemAssEmp)
				{
					ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.CostItemFactoryWarningSplitCostItemAssemblyEmployment, null);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Counts the set bits in the enum's int value across all 32 bits. For example, two
		/// single-bit flags combined give 2.
		/// </summary>
		private int GetFlagCountInCostTypes(CostTypes costTypes)
		{
			BitArray flags = new BitArray(new[] { (int)costTypes });
			return flags.OfType<bool>().Count(x => x);
		}

		public bool SplitCostItemsByCostType(ArrayList costItems, Job job)
		{
			if (!CanSplitCostItems(costItems))
			{
				return false;
			}

			CostItem ci = (CostItem)costItems[0];
			CostTypes costTypesInCostItem = GetCostTypesFromCostItem(ci);
			// With fewer than two cost types present, the split could not produce more than one
			// item.
			if (GetFlagCountInCostTypes(costTypesInCostItem) < 2)
			{
				ErrorHandler.Instance.ShowError(UIContent.Attention, String.Format(UIContent.CostItemFactoryErrorContainsLessThanTwoCostTypes, ci), null);
				return false;
			}

			CostTypes costTypesToExcludeSelected;
			using (SplitCostItemByCostTypeDialog form = new SplitCostItemByCostTypeDialog(costTypesInCostItem))
			{
				if (form.ShowDialog(GuiThreadInvoker.ActiveMainDialog) == DialogResult.Cancel)
				{
					return false;
				}

				// The cost types chosen in the dialog are used as the types to exclude.
				costTypesToExcludeSelected = form.SelectedCostTypes;
			}

			return SplitCostItemByCostType(ci, costTypesToExcludeSelected, costTypesInCostItem);
		}

		private bool SplitCostItemByCostType(CostItem costItem, CostTypes costTypesToExcludeSelected, CostTypes costTypesInCostItem)
		{
			// Excluded types are limited to those present. The types left over make one more item,
			// unless every type is excluded. Example: 3 present and 1 excluded gives 2 items; 3
			// present and 3 excluded gives 3.
			CostTypes costTypesToExclude = costTypesToExcludeSelected & costTypesInCostItem;
			int costTypesToExcludeCount = GetFlagCountInCostTypes(costTypesToExclude);
			int costTypesInCostItemCount = GetFlagCountInCostTypes(costTypesInCostItem);
			int numberCreatedCostItems = costTypesToExcludeCount < costTypesInCostItemCount ? costTypesToExcludeCount + 1 : costTypesToExcludeCount;

			// The value returned by the work request is cast to bool, so
			// SplitCostItemByCostTypeWork's result must be a bool.
			return (bool)RequestWork(new[] { costItem.JobAttachedTo }, this, nameof(SplitCostItemByCostTypeWork), true, false, null, new object[] { costItem, costTypesToExclude, costTypesInCostItem, numberCreatedCostItems });
		}

		/// <summary>
		/// Collects the cost types used anywhere in the item's subtree, itself included. Types come
		/// from resource employments, plugged category values and category adjustments.
		/// </summary>
		private CostTypes GetCostTypesFromCostItem(CostItem costItem)
		{
			CostTypes costTypesInCostItem = (CostTypes)0;
			foreach (CostItem ci in costItem.GetAllChildCostItemsInclusive())
			{
				// Keeps resource employments that are not in an assembly, or whose parent is not
				// of the assembly employment type. When ResourceAssembly is set, the parent is
				// cast to AssemblyEmployment.
				foreach (ResourceEmployment re in ci.Employments.OfType<ResourceEmployment>().Where(re => re.ResourceAssembly == null || ((AssemblyEmployment)re.Parent).EmploymentType != (int)Employment.EmploymentTypes.AssemblyEmployment))
				{
					// Labour maps to Labor, both equipment kinds to Equipment, and material,
					// sundry and supplies to Material. Any other resource type counts as Other.
					switch (re.ResourceTypeUID)
					{
						case ResourceTypes.Labour:
							costTypesInCostItem |= CostTypes.Labor;
							break;
						case ResourceTypes.OwnedEquipment:
						case ResourceTypes.RentedEquipment:
							costTypesInCostItem |= CostTypes.Equipment;
							break;
						case ResourceTypes.Material:
						case ResourceTypes.Sundry:
						case ResourceTypes.Supplies:
							costTypesInCostItem |= CostTypes.Material;
							break;
						default:
							costTypesInCostItem |= CostTypes.Other;
							break;
					}
				}
				
				// These local functions capture the current ci, so each check reads the cost item
				// being visited.
				bool funcHasPlugValue(string categoryNameFunc)
				{
					return !BusinessObject.IsZero(ci.GetPluggedValue(CostCategoryManager.GetCostCategoryIndex(categoryNameFunc)));
				}
				
				bool funcHasAdjustmentValue(string categoryName)
				{
					return ci.IsCategoryAdjusted(CostCategoryManager.GetCostCategory(categoryName));
				}

				// A plug adds a cost type for each category group with a nonzero plugged value.
				if (ci.CostItemPlug != null)
				{
					if (funcHasPlugValue("Labor"))
					{
						costTypesInCostItem |= CostTypes.Labor;
					}

					if (funcHasPlugValue("Owned Equipment") || funcHasPlugValue("Rented Equipment"))
					{
						costTypesInCostItem |= CostTypes.Equipment;
					}

					if (funcHasPlugValue("Supplies") || funcHasPlugValue("Materials"))
					{
						costTypesInCostItem |= CostTypes.Material;
					}

					if (funcHasPlugValue("Subcontract") || funcHasPlugValue("Fees") ||
						funcHasPlugValue("Allowance") || funcHasPlugValue("Custom Category1") ||
						funcHasPlugValue("Undefined Total"))
					{
						costTypesInCostItem |= CostTypes.Other;
					}
				}

				// Adjusted categories add cost types by the same grouping, whether the adjustment
				// is on cost or on billing values.
				if (ci.HasAdjustmentValues || ci.HasAdjustmentValuesBilling)
				{
					if (funcHasAdjustmentValue("Labor"))
					{
						costTypesInCostItem |= CostTypes.Labor;
					}

					if (funcHasAdjustmentValue("Owned Equipment") || funcHasAdjustmentValue("Rented Equipment"))
					{
						costTypesInCostItem |= CostTypes.Equipment;
					}

					if (funcHasAdjustmentValue("Supplies") || funcHasAdjustmentValue("Materials"))
					{
						costTypesInCostItem |= CostTypes.Material;
					}

					if (funcHasAdjustmentValue("Subcontract") || funcHasAdjustmentValue("Fees") ||
						funcHasAdjustmentValue("Allowance") || funcHasAdjustmentValue("Custom Category1") ||
						funcHasAdjustmentValue("Undefined Total"))
					{
						costTypesInCostItem |= CostTypes.Other;
					}
				}
			}

			return costTypesInCostItem;
		}

		/// <summary>
		/// Asks for the number of parts and a confirmation, then requests SplitCostItem for the
		/// single checked cost item. Any cancel or refusal returns without doing anything.
		/// </summary>
		public void PromptSplitCostItems(ArrayList costItems)
		{
			if (!CanSplitCostItems(costItems))
			{
				return;
			}

			CostItem ci = (CostItem)costItems[0];
			Job job = ci.JobAttachedTo;
			int parts = 0;
			using (SplitCostItemsForm form = new SplitCostItemsForm())
			{
				DialogResult result = form.ShowDialog(GuiThreadInvoker.ActiveMainDialog);

				if (result == DialogResult.OK)
				{
					parts = form.NumberOfParts;
				}
			}

			// A cancelled dialog leaves parts at 0, so it also ends here.
			if (parts <= 0)
			{
				return;
			}

			string message = String.Format(UIContent.CostItemFactoryPromptSplit, parts);
			if (!BusinessObjectManager.Instance.GetConfirmationFromUser("ConfirmSplitCostItems", message, null, false, true))
			{
				return;
			}

			// For an original budget leaf, a false answer from GetBranchDecisionShort stops the
			// split.
			if (ci.IsOriginalBudgetLeaf && !ci.GetBranchDecisionShort())
			{
				return;
			}

			string verb = "Split " + ConstructLogDescriptor(ci) + " into " + parts + " parts";
			string logDescription = ConstructFormattedLogEntry(ToString(), verb, "WbsCode", ci.WbsCode);
			RequestWork(new[] { job }, this, nameof(SplitCostItem), true, false, logDescription, new object[] { ci, parts });
		}

		/// <summary>
		/// Returns the subtree in depth-first pre-order. addItself applies only to the root, since
		/// descendants are always considered. leavesOnly keeps only leaf items.
		/// </summary>
		public ArrayList GetAllChildCostItems(CostItem costItem, bool addItself, bool leavesOnly)
		{
			ArrayList allCostItems = new ArrayList();
			AddAllChildCostItems(costItem, allCostItems, addItself, leavesOnly);
			return allCostItems;
		}

		private void AddAllChildCostItems(CostItem costItem, ArrayList result, bool addItself, bool leavesOnly)
		{
			if (addItself)
			{
				if (!leavesOnly || costItem.IsLeaf)
				{
					result.Add(costItem);
				}
			}

			foreach (CostItem ci in costItem.ChildCostItems)
			{
				AddAllChildCostItems(ci, result, true, leavesOnly);
			}
		}
	}
}
