/*
 * Decides which cost item actions are visible and enabled for the hosting form and selection, and
 * carries them out: scheduling, suspending, indent and outdent, inserts, merges, quotes, quantity
 * roll-ups, assembly employments, swapping or removing resources and assemblies, and pay item
 * unassignment. Each handler gets a BusinessObjectActionEventArgs that carries the parent form,
 * the job and the selection, and several handlers first rewrite that selection through
 * UpdateSelectedObjects. Data changes are mostly queued with RequestWork, which names a factory or
 * static method as a string and passes its arguments in order. ConfirmSwap narrows a caller's list
 * of affected items in place, and that narrowed list is what gets queued. The constructor keeps
 * the typed factory in mCostItemFactory and subscribes to the job properties dialog's plug-day
 * event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using TalvoNix.CostItemServices;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.CostItemServices.Parametric.GUI;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.SecurityServices;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices.GUI
{
	public class CostItemFactoryActionConsumer : BusinessObjectFactoryActionConsumer
	{
		/// <summary>
		/// Response code passed to GetConfirmationFromUser when RemovePayItemAssignment asks the
		/// user to confirm unassigning pay items.
		/// </summary>
		private const string CostItemUnassignPayItemResponseCode = "CostItemUnassignPayItemDecision";
		/// <summary>
		/// Response code used by HandleMergeCostItems in two ways: to read a stored answer through
		/// UserPreferences.GetUserResponse, and to ask the user when no stored answer exists.
		/// </summary>
		private const string ExplodeResourceAssemblyBeforeMerge = "PromptToExplodeResourceAssemblyBeforeMerge";
		/// <summary>
		/// The same factory that is passed to the base constructor, kept with its CostItemFactory
		/// type so that root lookup, scheduling, plug-day and branch-decision calls need no cast.
		/// </summary>
		private CostItemFactory mCostItemFactory;

		public CostItemFactoryActionConsumer(CostItemFactory factory)
			: base(factory)
		{
			mCostItemFactory = factory;

			// RecalculatePlugDays is reached through the type name, so it is a static event, and
			// each constructed instance adds its own handler to it.
			JobPropertiesDialog.RecalculatePlugDays += HandleRecalculatePlugDaysFromJobProperties;
		}

		/// <summary>
		/// When the register dialog's last focused indent/outdent control is a TreeListEx, or
		/// nothing is selected, the selection becomes just the focused cost item. If no item is
		/// focused, the selection is left unchanged. In a CostItemDialog the selection is replaced
		/// by the dialog's CostItems. Every other form is left untouched.
		/// </summary>
		private void UpdateSelectedObjects(BusinessObjectActionEventArgs args)
		{
			if (args.ParentForm is CostItemRegisterDialog)
			{
				CostItemRegisterDialog registerDialog = (CostItemRegisterDialog)args.ParentForm;
				// With a TreeListEx last focused, any grid selection is discarded in favour of the
				// focused item, even when SelectedObjects is not null.
				if ((registerDialog.mLastFocusedDentable is TreeListEx) || args.SelectedObjects == null)
				{
					CostItem item = registerDialog.GetFocusedCostItem();
					if (item != null)
					{
						args.SelectedObjects = new ArrayList();
						args.SelectedObjects.Add(item);
					}
				}
			}
			else
				if (args.ParentForm is CostItemDialog)
				{
					CostItemDialog dialog = (CostItemDialog)args.ParentForm;
					args.SelectedObjects = dialog.CostItems;
				}
		}

		/// <summary>
		/// Like UpdateSelectedObjects, but an empty selection falls back to a root item so that
		/// insert-subordinate still has a target. In an assembly dialog that root is the root cost
		/// item of the first CostItemAssembly among the controller's records, and elsewhere it is
		/// the job's root cost item. If no root is found, SelectedObjects stays null and the
		/// callers stop on IsEmptySelection.
		/// </summary>
		private void UpdateSelectedObjectsForInsertSubordinate(BusinessObjectActionEventArgs e)
		{
			UpdateSelectedObjects(e);
			if (e.SelectedObjects == null)
			{
				CostItem rootCostItem = null;

				if (IsCostItemAssemblyDialog(e.ParentForm))
				{
					var ca = e.Controller.RecordBusinessObjects.OfType<CostItemAssembly>().FirstOrDefault();
					rootCostItem = ca == null ? null : ca.GetRootCostItem();
				}
				else
				{
					rootCostItem = mCostItemFactory.GetRootCostItem(e.Job);
				}

				if (rootCostItem != null)
				{
					e.SelectedObjects = new ArrayList();
					e.SelectedObjects.Add(rootCostItem);
				}
			}
		}

		/// <summary>
		/// In an assembly record dialog where the base destination is the assembly itself, inserts
		/// are redirected to cost items instead: the current selection if there is one, otherwise
		/// the assembly's root cost item, wrapped in a new single-element list.
		/// </summary>
		protected override ArrayList GetInsertDestinationObjects(BusinessObjectActionEventArgs args)
		{
			var result = base.GetInsertDestinationObjects(args);

			if (args.ParentForm is CostItemAssemblyRecordDialog && result[0] is CostItemAssembly)
			{
				if (args.SelectedObjects != null)
				{
					result = args.SelectedObjects;
				}
				else
				{
					var ca = result[0] as CostItemAssembly;
					result = new ArrayList(new object[] { ca.GetRootCostItem() });
				}
			}
			return result;
		}

		/// <summary>
		/// Starts from the base result and applies only the first matching rule of an if-else
		/// chain, so the order of the rules decides the outcome. Example: in a pay item register
		/// dialog for a library job, the pay item branch is taken, so the library-job AddQuote rule
		/// is never reached. Likewise, in a DependentCostItemDialog only EditOpen and EditCopy can
		/// remain visible, whatever the other rules say.
		/// </summary>
		public override bool IsActionVisible(Action action, ActionEventArgs e)
		{
			bool visible = base.IsActionVisible(action, e);
			// The cast assumes that callers always pass BusinessObjectActionEventArgs; any other
			// ActionEventArgs raises InvalidCastException here.
			var args = (BusinessObjectActionEventArgs)e;

			if (args.ParentForm is DependentCostItemDialog
				&& args.Action.Identifier != "EditOpen"
				&& args.Action.Identifier != "EditCopy")
			{
				visible = false;
			}
			else if (args.Action.Identifier == "Unassign" && !IsPayItemDialog(args.ParentForm))
			{
				visible = false;
			}
			else if (action.Identifier == "NavigateToAllocationItem" && !(e.ParentForm is CostItemRegisterDialog))
			{
				visible = false;
			}
			else if (args.Action.Identifier == "EditCostItemAssemblyEmployment" || args.Action.Identifier == "BreakCostItemAssemblyLink")
			{
				if (args.IsEmptySelection || !args.SelectedObjects.OfType<CostItem>().All(x => x.IsCostItemAssemblyEmployment))
				{
					visible = false;
				}
			}
			else
				if (IsPayItemRegisterDialog(args.ParentForm))
				{
					// In tree mode, with no view, or with a non-detail view, only actions whose
					// consumer type is exactly BusinessObjectFactoryActionConsumer stay visible,
					// so actions consumed by this class are hidden. In a detail view, everything
					// except children of the View menu stays as base decided.
					visible = (args.ChosenInterface == InterfaceFlags.Tree) || args.ActualView == null || !args.ActualView.IsDetailView
						? visible && args.Action.TypeOfConsumer == typeof(BusinessObjectFactoryActionConsumer)
						: visible && args.Action.ParentIdentifier != "View";
				}
				else if (IsCostItemAssemblyDialog(args.ParentForm))
				{
					// Inside cost item assembly dialogs, dependent insertion, scheduling, plug-day
					// calculation, quoting and merging are always hidden.
					if (args.Action.Identifier == "InsertDependentCostItem"
						|| args.Action.Identifier == "Schedule"
						|| args.Action.Identifier == "Unschedule"
						|| args.Action.Identifier == "Calculate Plug Days..."
						|| args.Action.Identifier == "AddQuote"
						|| args.Action.Identifier == "MergeCostItems"
						)
					{
						visible = false;
					}
				}
				else if (args.Job?.IsLibraryJob ?? false)
				{
					if (args.Action.Identifier == "AddQuote")
					{
						visible = false;
					}
				}
				else if (IsCompareAwardDialog(args.ParentForm))
				{
					visible = false;
				}
				else if (args.SelectedObjects?.Count == 1)
				{
					if (action.Identifier == "Split"
						|| action.Identifier == "InsertSubordinate")
					{
						visible = !((CostItem)args.FirstObject).IsMergePreview;
					}
				}

			return visible;
		}

		/// <summary>
		/// The selection is refreshed first, so the rules below see the same objects that the
		/// handler will later act on. In the single-selection branch the item's own capability flag
		/// replaces the base result outright, so it can also enable an action that base had
		/// disabled.
		/// </summary>
		public override bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;
			UpdateSelectedObjects(args);
			bool enabled = base.IsActionEnabled(action, e);

			if (IsCompareAwardDialog(args.ParentForm))
			{
				enabled = false;
			}
			else
			{
				if (action.Identifier == "EditNew")
				{
					// EditNew is disabled when there is no job, while the job is maintaining its
					// CBS structure, or in the pay item register once the original budget is
					// established. The early return skips every later rule.
					if (args.Job == null || args.Job.IsMaintainingCBSStructure || (args.Job.IsOriginalBudgetEstablished && IsPayItemRegisterDialog(args.ParentForm)))
					{
						enabled = false;

						return enabled;
					}
				}

				if (action.Identifier == "EditDelete" && IsPayItemRecordDialog(args.ParentForm))
				{
					enabled = false;
				}
				else
					if (action.Identifier == "EditPaste" && IsPayItemDialog(args.ParentForm))
					{
						enabled = false;
					}
					else
						if (action.TypeOfConsumer == this.GetType())
						{
							// These update, swap and remove actions need exactly one assembly when
							// run from an assembly record dialog. Example: two assemblies give
							// Count() 2, so the action is disabled. In any other form the list is
							// null and enabled is left as base set it.
							if (action.Identifier == "UpdateAssemblies" || action.Identifier == "UpdateUniqueAssemblies" || action.Identifier == "SwapResource" || action.Identifier == "SwapAssembly" || action.Identifier == "RemoveResource" || action.Identifier == "RemoveAssembly")
							{
								var assemblies = (e.ParentForm as CostItemAssemblyRecordDialog)?.GetRecordDialogCostItemAssemblies();
								if (assemblies != null && assemblies.Count() != 1)
								{
									enabled = false;
								}
							}
							else
								if (args.IsEmptySelection)
								{
									// With nothing selected, an already enabled action stays
									// enabled only if it is a parent menu entry or an action that
									// can run without a target. InsertSubordinate falls back to a
									// root item, and the others listed here are expand/collapse
									// and dependent insertion.
									if (enabled)
									{
										enabled = action.IsParent
											|| action.Identifier == "InsertSubordinate"
											|| action.Identifier == "InsertCostItemAssemblySubordinate"
											|| action.Identifier == "ExpandAllSubordinates"
											|| action.Identifier == "CollapseAllSubordinates"
											|| action.Identifier == "InsertDependentCostItem";
									}
								}
								else
									if (args.SelectedObjects.Count == 1)
									{
										// With exactly one selection, FirstObject is cast to
										// CostItem, so a non-cost-item selection raises
										// InvalidCastException here.
										CostItem item = (CostItem)args.FirstObject;

										if (action.Identifier == "Indent")
										{
											enabled = item.CanIndent;
										}
										else
											if (action.Identifier == "Outdent")
											{
												enabled = item.CanOutdent;
											}
											else
												if (action.Identifier == "Insert" || action.Identifier == "InsertCostItemAssembly")
												{
													enabled = item.CanInsertBefore;
												}
												else
													if (action.Identifier == "InsertDependentCostItem")
													{
														// A dependent item can go at a job item, or where a
														// predefined item may be inserted before the
														// selected one.
														enabled = item.IsJobItem || item.CanInsertPredefinedBefore;
													}
													else
														if (action.Identifier == "InsertSubordinate" || action.Identifier == "InsertCostItemAssemblySubordinate")
														{
															enabled = item.CanInsertSubordinate;
														}
														else
															if (action.Identifier == "Split")
															{
																enabled = item.CanSplit;
															}
															else
																if (action.Identifier == "SplitByCostType")
																{
																	enabled = item.CanSplitByCostType;
																}
																else
																	if (action.Identifier == "MergeCostItems")
																	{
																		enabled = item.CanBeMerged;
																	}
																	else
																		if (action.Identifier == "InsertResource" || action.Identifier == "InsertAssembly")
																		{
																			enabled = item.CanInsertResource;
																		}
																		else
																			if (action.Identifier == "ToggleSuspended")
																			{
																				enabled = item.CanSuspend;
																			}
																			else
																				if (action.Identifier == "NavigateToAllocationItem")
																				{
																					enabled = item.IsAllocationDistribution;
																				}
																				else
																					if (action.Identifier == "Schedule")
																					{
																						// Scheduling is offered even for an item that is
																						// already scheduled; ChangeIsScheduled later narrows
																						// the items to top-level ones.
																						enabled = true;
																					}
																					else
																						if (action.Identifier == "Unschedule")
																						{
																							enabled = item.IsScheduled;
																						}
																						else
																							if (action.Identifier == "ShowSubtotalCalculator")
																							{
																								enabled = CanShowSubtotalCalculator(args);
																							}
																							else
																								if (action.Identifier == "AddQuote")
																								{
																									// Quote eligibility comes entirely from the
																									// factory's QuoteableFilter.
																									enabled = CostItemFactory.GetFactory().QuoteableFilter.Evaluate(item);
																								}
																								else if (action.Identifier == "RollUpQuantities")
																								{
																									enabled = RollUpDialog.CanShow(item);
																								}
									}
									else
									{
										// With several items selected, actions that act on a
										// single position are disabled. The loops below require
										// every selected item to allow the action. Example: three
										// items where only the second has CanSuspend false
										// disables ToggleSuspended.
										if (action.Identifier == "Indent"
											|| action.Identifier == "Outdent"
											|| action.Identifier == "Insert"
											|| action.Identifier == "Split"
											|| action.Identifier == "SplitByCostType"
											|| action.Identifier == "MergeCostItems"
											|| action.Identifier == "InsertCostItemAssembly"
											|| action.Identifier == "InsertCostItemAssemblySubordinate"
											|| action.Identifier == "NavigateToAllocationItem"
											|| action.Identifier == "RollUpQuantities"
										)
										{
											enabled = false;
										}
										else
											if (action.Identifier == "InsertSubordinate")
											{
												foreach (CostItem item in args.SelectedObjects)
												{
													if (!item.CanInsertSubordinate)
													{
														enabled = false;
														break;
													}
												}
											}
											else
												if (action.Identifier == "InsertResource" || action.Identifier == "InsertAssembly")
												{
													foreach (CostItem item in args.SelectedObjects)
													{
														if (!item.CanInsertResource)
														{
															enabled = false;
															break;
														}
													}
												}
												else
													if (action.Identifier == "ToggleSuspended")
													{
														foreach (CostItem item in args.SelectedObjects)
														{
															if (!item.CanSuspend)
															{
																enabled = false;
																break;
															}
														}
													}
													else
														if (action.Identifier == "Schedule")
														{
															// Scheduling several items is enabled whenever
															// anything is selected; non-top-level items are
															// dropped later.
															enabled = args.SelectedObjects.Count > 0;
														}
														else
															if (action.Identifier == "Unschedule")
															{
																// Unlike the loops above, Unschedule needs only one
																// scheduled item among the selection.
																enabled = args.SelectedObjects.OfType<CostItem>().Any(ci => ci.IsScheduled);
															}
															else
																if (action.Identifier == "ShowSubtotalCalculator")
																{
																	enabled = CanShowSubtotalCalculator(args);
																}
																else
																	if (action.Identifier == "AddQuote")
																	{
																		foreach (CostItem item in args.SelectedObjects)
																		{
																			if (!CostItemFactory.GetFactory().QuoteableFilter.Evaluate(item))
																			{
																				enabled = false;
																				break;
																			}
																		}
																	}
																	else if (args.Action.Identifier == "EditCostItemAssemblyEmployment")
																	{
																		// Editing needs a single shared employment UID.
																		// Items with Guid.Empty count as a value of their
																		// own, so selecting one employed item and one item
																		// outside any employment gives a distinct count of 2
																		// and disables the action.
																		if (args.IsEmptySelection
																			|| args.SelectedObjects.OfType<CostItem>().Select(x => x.CostItemAssemblyEmploymentUID).Distinct().Count() > 1)
																		{
																			enabled = false;
																		}
																	}
									}
						}

		}
		
			return enabled;
		}

		/// <summary>
		/// Opening exactly one FinanceCostItem shows the job's cash flow dialog instead of the
		/// usual record dialog.
		/// </summary>
		protected override void HandleActionOpen(object sender, BusinessObjectActionEventArgs e)
		{
			if (e.SelectedObjectCount == 1 && e.SelectedObjects[0] is FinanceCostItem)
			{
				JobFactory.GetFactory().GetCashFlowController().ShowDialogFromRegister(e.Job);
			}
			else
			{
				base.HandleActionOpen(sender, e);
			}
		}

		/// <summary>
		/// Raised from the job properties dialog. It gathers every cost item of the job whose
		/// IsScheduleRolledUp is true and prompts plug-day calculation for them. If there are none,
		/// it shows a message instead.
		/// </summary>
		private void HandleRecalculatePlugDaysFromJobProperties(Job job)
		{
			ArrayList calcAll = new ArrayList(mCostItemFactory.GetBusinessObjects(job, "IsScheduleRolledUp", true));

			if (calcAll.Count == 0)
			{
				Utility.MessageBoxShow(UIContent.CostItemFactoryActionConsumerMessageNoRolledUpCostItems);
			}
			else
			{
				mCostItemFactory.PromptCalculatePlugDays(job, calcAll);
			}
		}

		/// <summary>
		/// Same prompt as the job properties path, but limited to the current selection.
		/// </summary>
		private void CalculatePlugDays(object sender, BusinessObjectActionEventArgs e)
		{
			mCostItemFactory.PromptCalculatePlugDays(e.Job, e.SelectedObjects);
		}

		/// <summary>
		/// The calculator is available only with at least one row selected and a focused column
		/// that is either TotalCost or a top-level category total column, recognised by its
		/// field-name prefix.
		/// </summary>
		private bool CanShowSubtotalCalculator(BusinessObjectActionEventArgs e)
		{
			if (e.SelectedObjectCount < 1)
				return false;
			var col = e.ActualView?.FocusedColumn;
			if (col == null)
				return false;
			return col.FieldName == "TotalCost" || col.FieldName.StartsWith("_TopLevelCategoryTotalCost@");
		}

		/// <summary>
		/// Sums the focused column and the man-hours over the selected items and shows the totals
		/// in a modal dialog. When several items are selected, parents are removed before summing,
		/// so a parent and its child are not counted twice.
		/// </summary>
		private void ShowSubtotalCalculator(object sender, BusinessObjectActionEventArgs e)
		{
			if (e.ActualView?.FocusedColumn == null || e.SelectedObjectCount < 1)
				return;
			// costItems is the same list object as e.SelectedObjects, not a copy.
			ArrayList costItems = e.SelectedObjects;
			if (costItems.Count > 1)
			{
				BusinessObjectFactory.RemoveParents(costItems);	// don't sum both the children and the parents
			}

			if (costItems.Count > 0)
			{
				var column = e.ActualView.FocusedColumn;
				if (column == null)
					return;

				double sum = 0d;
				double manhours = 0d;
				Currency currency1 = null;
				// The first item's currency is kept only when every item refers to the very same
				// Currency instance. Otherwise the job's default currency is shown. Example: items
				// in A, A and B give sameCurrency1 false, so the default currency is used, while
				// sum is still the three column values added as they are.
				bool sameCurrency1 = true;

				foreach (CostItem item in costItems)
				{
					var currency2 = (Currency)item.Currency;

					if (currency1 == null)
					{
						currency1 = currency2;
					}
					// ReferenceEquals compares instances, so two different objects describing the
					// same currency count as a mismatch.
					if (!ReferenceEquals(currency1, currency2))
					{
						sameCurrency1 = false;
					}

					sum += item.GetColumnDouble(column.FieldName);
					manhours += item.ManHoursSummary;
				}
				
				if (!sameCurrency1)
				{
					currency1 = CurrencyFactory.GetFactory().GetDefaultCurrency(e.Job);
				}

				using (var dialog = new CostItemSubtotalCalculatorDialog(e.Job, column.FieldName, sum, manhours, currency1))
				{
					dialog.ShowDialog(e.ParentForm);
				}
			}
		}

		/// <summary>
		/// In the register dialog only, with exactly one item selected, this moves the grid
		/// selection to that item's allocation source. Nothing happens if the item has no source.
		/// </summary>
		private void HandleNavigateToAllocationItem(object sender, BusinessObjectActionEventArgs e)
		{
			if (!(e.ParentForm is CostItemRegisterDialog))
				return;
			if (e.SelectedObjectCount != 1)
				return;
			CostItem costitem = ((CostItem)e.SelectedObjects[0]).AllocationSourceCostItem;
			if (costitem != null)
				e.Grid.SelectRowByKey((GridView)e.Grid.PrimaryView, costitem);
		}

		private void HandleSchedule(object sender, BusinessObjectActionEventArgs e)
		{
			ChangeIsScheduled(e, true);
		}

		private void HandleUnschedule(object sender, BusinessObjectActionEventArgs e)
		{
			ChangeIsScheduled(e, false);
		}

		/// <summary>
		/// Cancelled is set first, so every early exit leaves the action cancelled; it is cleared
		/// only when work is actually queued. The copy is sorted because BinarySearch needs a
		/// sorted list, which relies on the cost items being comparable.
		/// </summary>
		private void ChangeIsScheduled(BusinessObjectActionEventArgs args, bool isScheduled)
		{
			args.Cancelled = true;

			ArrayList items = new ArrayList(args.SelectedObjects);
			items.Sort();

			CostItem root = mCostItemFactory.GetRootCostItem(args.Job);
			// If the root is selected, scheduling targets the root's children, and unscheduling
			// also puts the root itself first in the list.
			if (items.BinarySearch(root) > -1)
			{
				items = new ArrayList(root.ChildCostItems);
				if (!isScheduled)
				{
					items.Insert(0, root);
				}
			}
			else
			{
				// Otherwise, descendants of other selected items are dropped, and then only direct
				// children of the root are kept. Example: selecting 1.2 (parent 1) and 2 (parent
				// root) drops 1.2 and keeps 2, so no message appears. Selecting only 1.2 leaves
				// the list empty, so the user is told why.
				BusinessObjectFactory.RemoveChildren(items);

				bool removedForInvalidParent = false;
				bool removedForRollUp = false;

				for (int index = 0; index < items.Count; index++)
				{
					var costItem = (CostItem)items[index];

					if ((CostItem)costItem.Parent != root)
					{
						// index-- makes up for RemoveAt shifting the following items down by one.
						items.RemoveAt(index--);
						removedForInvalidParent = true;
						// A removed item counts as a roll-up case only when scheduling and its
						// rolled-up-to ancestor is already scheduled; that message takes
						// precedence over the superior-level message.
						if (isScheduled)
						{
							CostItem rolledUpTo = costItem.GetParentScheduleRolledUpTo();
							if (rolledUpTo != null)
							{
								if (rolledUpTo.IsScheduled)
								{
									removedForRollUp = true;
								}
							}
						}
					}
				}

				if (items.Count == 0)
				{
					if (removedForRollUp)
					{
						Utility.MessageBoxShow(args.ParentForm, UIContent.CostItemFactoryActionConsumerMessageCostItemIsRolledUp, null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					else if (removedForInvalidParent)
					{
						string changeType = isScheduled ? UIContent.VerbSchedule : UIContent.VerbUnschedule;
						Utility.MessageBoxShow(args.ParentForm, string.Format(UIContent.CostItemFactoryActionConsumerMessageScheduleSuperior, changeType), null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}
			}

			if (items.Count > 0)
			{
				if (isScheduled)
				{
					// VerifyScheduleLevel returns -1 to stop scheduling. Any other value is passed
					// on to SetCostItemsIsScheduledWork, while unscheduling always passes -1.
					int planDayLevel = mCostItemFactory.VerifyScheduleLevel();
					if (planDayLevel > -1)
					{
						string work = "Scheduling Cost Items";
						// RequestWork calls the factory method named by the string with the
						// trailing arguments in order, so the method name and the argument list
						// must match that method's signature.
						BusinessObjectFactory.RequestWork(args.JobArray, mCostItemFactory, "SetCostItemsIsScheduledWork", true, false, work, (BusinessObjectFactory.ImpossibleType)null, args.Job, items, true, planDayLevel);
						args.Cancelled = false;
					}
				}
				else
				{
					if (mCostItemFactory.VerifyUnschedule(items))
					{
						string work = "Unscheduling Cost Items";
						BusinessObjectFactory.RequestWork(args.JobArray, mCostItemFactory, "SetCostItemsIsScheduledWork", true, false, work, (BusinessObjectFactory.ImpossibleType)null, args.Job, items, false, -1);
						args.Cancelled = false;
					}
				}
			}
		}

		/// <summary>
		/// Flips each selected item on its own. Items that are not suspended and can be suspended
		/// get IsSuspendedByUser true, and items that are currently suspended get false. Both lists
		/// are materialised with ToList before either update, so items suspended by the first call
		/// are not picked up and cleared by the second.
		/// </summary>
		private void ToggleSuspended(object sender, BusinessObjectActionEventArgs e)
		{
			UpdateSelectedObjects(e);

			if (!e.IsEmptySelection)
			{
				bool processed;
				var selectedObjects = e.SelectedObjects.OfType<CostItem>();
				var resetSuspended = selectedObjects.Where(x => !x.IsSuspended && x.CanSuspend).ToList();
				var setSuspended = selectedObjects.Where(x => x.IsSuspended).ToList();

				if (resetSuspended.Any())
				{
					// mFactory is the base class's factory, the same object as mCostItemFactory.
					mFactory.ProcessDataColumnEvent(new ArrayList(resetSuspended.ToArray()), "IsSuspendedByUser", true, InputSource.Normal, out processed);
				}

				if (setSuspended.Any())
				{
					mFactory.ProcessDataColumnEvent(new ArrayList(setSuspended.ToArray()), "IsSuspendedByUser", false, InputSource.Normal, out processed);
				}
			}
		}

		/// <summary>
		/// Inserts one new cost item at the first selected item through the InsertCostItem work,
		/// then selects the new item.
		/// </summary>
		private void HandleInsert(object sender, BusinessObjectActionEventArgs e)
		{
			UpdateSelectedObjects(e);
			CostItem item = e.FirstObject as CostItem;

			if (item != null)
			{
				CostItem insertedCostItem = (CostItem)BusinessObjectFactory.RequestWork(e.JobArray, mCostItemFactory, "InsertCostItem", true, false, "Insert Cost Item", new object[] { item });
				if (insertedCostItem != null)
				{
					// In a pay item dialog, if the new item did not get a pay item, it is given
					// the source item's PayItemUID, so it stays linked to the same pay item as the
					// item it was inserted at.
					if (IsPayItemDialog(e.ParentForm) && item.PayItem != null && insertedCostItem.PayItem == null)
					{
						// Pay item "locking" linking
						bool success;
						insertedCostItem.Factory.ProcessDataColumnEvent(insertedCostItem, "PayItemUID", item.PayItemUID, InputSource.Normal, out success);
					}

					ArrayList selectedObjects = new ArrayList();
					selectedObjects.Add(insertedCostItem);
					e.Controller.SelectBusinessObjects(selectedObjects, true, true);
				}
			}
		}

		/// <summary>
		/// Quote services are reached by reflection: the register dialog type of the factory named
		/// TalvoNix.QuoteServices.QuoteFactory must expose a public static AddQuoteForCostItem that
		/// takes a CostItem array. If GetMethod finds no such method it returns null, and the
		/// Invoke call then throws.
		/// </summary>
		private void HandleAddQuote(object sender, BusinessObjectActionEventArgs e)
		{
			if (e.SelectedObjects != null && e.SelectedObjects.Count > 0)
			{
				var quoteType = BusinessObjectManager.Instance.GetFactoryByTypeName("TalvoNix.QuoteServices.QuoteFactory").GetRegisterDialogType();
				var addQuoteCall = quoteType.GetMethod("AddQuoteForCostItem", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
				var items = e.SelectedObjects.OfType<CostItem>().ToArray();
				// The array is wrapped in an object[] so that it reaches the method as one
				// argument; the first Invoke argument is ignored for a static method.
				addQuoteCall.Invoke(quoteType, new object[] { items });
			}
		}
		/// <summary>
		/// The first selected cost item is the target that quantities roll up to. After OK with a
		/// chosen roll-up, ApplyRollUpDialogWork is queued on the roll-up's job, with two parallel
		/// lists (the rolling-up items and their roll-up UIDs) in the same index order.
		/// </summary>
		private void HandleRollUpQuantities(object sender, BusinessObjectActionEventArgs e)
		{
			CostItem costItemToRollTo = e.SelectedObjects?.OfType<CostItem>().FirstOrDefault();

			if (costItemToRollTo == null)
			{
				return;
			}

			using (RollUpDialog dialog = new RollUpDialog())
			{
				dialog.Init(costItemToRollTo);
				if (dialog.ShowDialog(e.ParentForm) == DialogResult.OK)
				{
					BusinessObject selectedRollUp = dialog.SelectedRollUp;

					if (selectedRollUp != null)
					{
						BusinessObjectRequestManager.RequestWork(new Job[] { selectedRollUp.JobAttachedTo }, typeof(CostItemFactoryActionConsumer), nameof(ApplyRollUpDialogWork), null, selectedRollUp, costItemToRollTo, new ArrayList(dialog.SelectedItems.Select((s)=> s.RollingUpItem).ToArray()), new ArrayList(dialog.SelectedItems.Select((s) => s.RollUpUID).ToArray()));
					}
				}				
			}
		}

		/// <summary>
		/// Runs as queued work, found by name through nameof. Inside one BatchHelper, the target
		/// gets the roll-up's UID and the roll-up quantity driver, and source item i gets uids[i].
		/// Example: items [A, B] with uids [u1, u2] set A to u1 and B to u2. The two lists must be
		/// the same length.
		/// </summary>
		private static void ApplyRollUpDialogWork(QuantityRollUp rollup, CostItem rollingUpToItem, ArrayList rollingUpFromItems, ArrayList uids)
		{
			using (new BatchHelper(rollingUpToItem.JobAttachedTo, EmploymentFactory.GetFactory()))
			{
				rollingUpToItem.QuantityRollUpUID = rollup.UID;
				rollingUpToItem.QuantityDriver = QuantityDriverFactory.GetFactory().GetRollUpQuantityDriver(rollingUpToItem.JobAttachedTo);

				for (int i = 0; i < rollingUpFromItems.Count; i++)
				{
					((IQuantityRollUpItem)rollingUpFromItems[i]).QuantityRollUpUID = (Guid)uids[i];
				}
			}
		}
		/// <summary>
		/// Splitting prompts the user through the factory for the current selection.
		/// </summary>
		private void HandleSplit(object sender, BusinessObjectActionEventArgs e)
		{
			CostItemFactory.GetFactory().PromptSplitCostItems(e.SelectedObjects);
		}

		private void HandleSplitByCostType(object sender, BusinessObjectActionEventArgs e)
		{
			// The bubble help is shown only when SplitCostItemsByCostType returns true.
			if (CostItemFactory.GetFactory().SplitCostItemsByCostType(e.SelectedObjects, e.Job))
			{
				BubbleHelp.Show("SplitCostItemByCostTypeBillingInformationUodated",
									UIContent.CostItemSplitByCostTypeModifedBillingDriveBubbleHelpText,
									e.ParentForm);
			}
		}

		/// <summary>
		/// Merges into the first selected item, but only as a preview: the preview is opened in a
		/// record dialog, and no merge is applied here. If ValidateMergeSubordinates fails the
		/// action stops; it also reports whether subordinates contain assemblies.
		/// </summary>
		private void HandleMergeCostItems(object sender, ActionEventArgs e)
		{
			CostItem merging = ((BusinessObjectActionEventArgs)e).SelectedObjects.Cast<CostItem>().FirstOrDefault();
			bool assemblyInSubordinates;
			if (!MergeUtil.ValidateMergeSubordinates(merging, out assemblyInSubordinates))
			{
				return;
			}

			bool explodeResourceAssemblies = false;

			var affected = CostItemFactory.GetFactory().GetAllChildCostItems(merging, true, false).Cast<CostItem>().ToList();

			// Explosion is considered only when subordinates contain assemblies and every
			// descendant's cost source is a detail. A stored answer is used if one exists;
			// otherwise the user is asked.
			bool allSimpleMerge = affected.All(x => x.CostSource.IsDetail);
			if (assemblyInSubordinates && allSimpleMerge)
			{
				string messageText = UIContent.PromptToExplodeBeforeMerge;
				var promptResponse = UserPreferences.GetUserResponse(ExplodeResourceAssemblyBeforeMerge);
				explodeResourceAssemblies = (promptResponse == null || promptResponse.Length == 0)
					? BusinessObjectManager.Instance.GetConfirmationFromUser(
					ExplodeResourceAssemblyBeforeMerge, UIContent.ExplodeResourceAssemblyBeforeMerge,
					null, false, true, false, messageText, 35)
					: UserPreferences.GetUserResponse(ExplodeResourceAssemblyBeforeMerge)[0];
			}

			var job = merging.JobAttachedTo;
			var info = new CostItemFactory.MergeCostItemInfo(merging);
			info.ExplodeResourceAssemblies = explodeResourceAssemblies;
			info.HasAwardedItems = affected.Any(x => x.IsAwarded);

			var warningMessage = $"{UIContent.CostItemFactoryMergeUnAwardQuotes}\n\n{ UIContent.PromptToProceed}";

			// If any affected item is awarded, the user is warned first, and answering No abandons
			// the merge.
			if (info.HasAwardedItems && Utility.MessageBoxShow( warningMessage, UIContent.Attention, MessageBoxButtons.YesNo) == DialogResult.No)
				return;

			var preview = MergeUtil.CreateMergePreview(job, merging, info);
			DialogManager.Instance.ShowRecordDialog(job, new ArrayList() {preview});
		}

		/// <summary>
		/// Puts keyboard focus back on the control last used for indenting or outdenting in the
		/// register dialog; other forms are ignored.
		/// </summary>
		private void FocusLastFocusedDentable(BusinessObjectActionEventArgs args)
		{
			CostItemRegisterDialog registerDialog = args.ParentForm as CostItemRegisterDialog;
			if (registerDialog != null && registerDialog.mLastFocusedDentable != null)
			{
				registerDialog.mLastFocusedDentable.Focus();
			}
		}

		/// <summary>
		/// Acts only on the first selected item. The item must be the last sibling, or
		/// GetBranchDecision must agree. Two move checks follow: the later siblings with the item
		/// as target, then the item with its grandparent as target. Only when both pass are
		/// listeners notified, a log entry built from the readable WBS code, and Outdent run on the
		/// item through RequestWork.
		/// </summary>
		private void OutdentSelection(object sender, BusinessObjectActionEventArgs e)
		{
			UpdateSelectedObjects(e);
			CostItem costItem = e.FirstObject as CostItem;

			if (costItem != null && costItem.CanOutdent)
			{
				// Make sure this is the last item before we include item in sub. This can happen in CBS edit mode.
				if (costItem.Next == null || costItem.GetBranchDecision(false))
				{
					// Check to see if it is allowed to move from/to these departments
					if (mCostItemFactory.OnIsMoveAllowed(e.Job, e.Job, costItem.SiblingsAfterSelf, new[] { costItem }))
					{
						// Parent.Parent assumes a grandparent exists; this is reached only after
						// CanOutdent has returned true.
						if (mCostItemFactory.OnIsMoveAllowed(e.Job, e.Job, new[] { costItem }, new[] { (CostItem)costItem.Parent.Parent }))
						{
							mCostItemFactory.OnCostItemsMoving(e.Job);

							string subject = "Outdent " + BusinessObjectFactory.ConstructLogDescriptor(costItem);
							string details = BusinessObjectFactory.ConstructFormattedLogEntry(mCostItemFactory.ToString(),
																								subject,
																								"WbsCode",
																								costItem.ReadableWbsCode,
																								null,
																								null);

							BusinessObjectFactory.RequestWork(e.JobArray, costItem, "Outdent", true, false, details);
							FocusLastFocusedDentable(e);
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only on the first selected item. The move is checked with the previous sibling as
		/// target, and the preceding sibling's branch decision must agree before Indent is queued.
		/// </summary>
		private void IndentSelection(object sender, BusinessObjectActionEventArgs e)
		{
			UpdateSelectedObjects(e);
			CostItem costItem = e.FirstObject as CostItem;

			if (costItem != null && costItem.CanIndent && costItem.Previous.GetBranchDecision(false))
			{
				if (mCostItemFactory.OnIsMoveAllowed(e.Job, e.Job, new[] { costItem }, new[] { costItem.Previous }))
				{
					mCostItemFactory.OnCostItemsMoving(e.Job);

					string subject = "Indent " + BusinessObjectFactory.ConstructLogDescriptor(costItem);
					string details = BusinessObjectFactory.ConstructFormattedLogEntry(costItem.Factory.ToString(),
																						subject,
																						"WbsCode",
																						costItem.ReadableWbsCode,
																						null,
																						null);

					BusinessObjectFactory.RequestWork(e.JobArray, costItem, "Indent", true, false, details);
					FocusLastFocusedDentable(e);
				}
			}
		}

		/// <summary>
		/// Uses the root fallback when nothing is selected, and returns silently if any selected
		/// item cannot take a subordinate. New items are created by the CreateSubordinates work; a
		/// CostItemDialog navigates to them, and other forms select them through the controller.
		/// </summary>
		private void InsertSubordinate(object sender, BusinessObjectActionEventArgs e)
		{
			UpdateSelectedObjectsForInsertSubordinate(e);

			if (e.IsEmptySelection)
			{
				return;
			}

			foreach (CostItem item in e.SelectedObjects)
			{
				if (!item.CanInsertSubordinate)
				{
					return;
				}
			}

			if (mCostItemFactory.GetBranchDecision(e.SelectedObjects, false))
			{
				StringBuilder logDescriptor = new StringBuilder();

				for (int i = 0; i < e.SelectedObjects.Count; i++)
				{
					logDescriptor.Append(BusinessObjectFactory.ConstructLogDescriptor((CostItem)e.SelectedObjects[i])).Append(", ");
				}
				// The selection is non-empty here, so the loop always leaves a trailing ", " to
				// cut. Example: items A and B build "A, B, ", which becomes "A, B".
				logDescriptor.Remove(logDescriptor.Length - 2, 2);

				string description = BusinessObjectFactory.ConstructFormattedLogEntry(mCostItemFactory.ToString(),
																						logDescriptor.ToString(),
																						"Insert Subordinate");
				var createdCostItems = (ArrayList)BusinessObjectFactory.RequestWork(e.JobArray, mCostItemFactory, "CreateSubordinates", true, false, description, new object[] { e.SelectedObjects });

				if (createdCostItems != null && createdCostItems.Count > 0)
				{
					if (e.ParentForm is CostItemDialog)
					{
						((CostItemDialog)e.ParentForm).Controller.NavigateToBusinessObject(createdCostItems, false);
					}
					else if (e.Controller != null)
					{
						e.Controller.SelectBusinessObjects(createdCostItems, true, true);
					}
				}
			}
		}

		/// <summary>
		/// The dialog chooses the kind of dependent item; it is placed at the first selected item,
		/// or with no position when nothing is selected. Bond, business tax and finance items are
		/// predefined: one is reproduced only if the job does not already have an item with that
		/// id, otherwise nothing is created.
		/// </summary>
		private void InsertDependentCostItem(object sender, BusinessObjectActionEventArgs e)
		{
			CostItem createdCostItem = null;

			Job job = e.Job;

			using (var dialog = new NewDependentCostItemDialog(job))
			{
				if (dialog.ShowDialog(e.ParentForm) == DialogResult.OK)
				{
					var selectedCostItem = e.FirstObject as CostItem;

					if (selectedCostItem == null || selectedCostItem.IsJobItem || selectedCostItem.CanInsertPredefinedBefore)
					{
						if (dialog.IsBasedOnBondTable || dialog.IsBasedOnJobPrice || dialog.IsBasedOnJobFinanceCost)
						{
							CostItem.PredefinedItemIds predefinedId = CostItem.PredefinedItemIds.None;

							if (dialog.IsBasedOnBondTable)
							{
								predefinedId = CostItem.PredefinedItemIds.Bond;
							}
							else if (dialog.IsBasedOnJobPrice)
							{
								predefinedId = CostItem.PredefinedItemIds.BusinessTax;
							}
							else if (dialog.IsBasedOnJobFinanceCost)
							{
								predefinedId = CostItem.PredefinedItemIds.Finance;
							}

							if (CostItemFactory.GetFactory().GetCostItemFromPredefinedId(job, predefinedId) == null)
							{
								createdCostItem = CostItemFactory.GetFactory().ReproducePredefinedCostItem(job, predefinedId, selectedCostItem);
							}
						}
						else if (mCostItemFactory.IsCustomDependentCostItem(dialog.CostItemType))
						{
							if (mCostItemFactory.CanCreateCustomDependentCostItem(job))
							{
								createdCostItem = 
									(CostItem)BusinessObjectFactory.RequestWork(	
										new Job[] { job }, 
										CostItemFactory.GetFactory(), 
										"InsertDependentCostItem", true,
										job, dialog.CostItemType, (object)selectedCostItem ?? typeof(CostItem));
							}
							else if (UIHelper.IsUserInteractionAllowed)
							{
								ErrorHandler.Instance.ShowError(UIContent.OperationProhibited, mCostItemFactory.GetCannotAddCustomBecausePredefinedExistMessage(job));
							}
						}
					}
				}
			}

			if (createdCostItem != null && e.Controller != null)
			{
				e.Controller.SelectBusinessObjects(new ArrayList() { createdCostItem }, true, true);
			}
		}

		/// <summary>
		/// Serves two actions. InsertCostItemAssembly anchors at the selected item (toSuperior),
		/// while the subordinate variant first applies the root fallback and requires
		/// CanInsertSubordinate and a positive branch decision. Exactly one item must be selected.
		/// </summary>
		private void InsertCostItemAssembly(object sender, BusinessObjectActionEventArgs e)
		{
			bool toSuperior = e.Action.Identifier == "InsertCostItemAssembly";

			if (!toSuperior)
			{
				UpdateSelectedObjectsForInsertSubordinate(e);
			}

			if (e.SelectedObjectCount != 1)
				return;
			var selectedItem = e.SelectedObjects?.OfType<CostItem>().FirstOrDefault();
			if (selectedItem == null)
				return;

			if (!toSuperior)
			{
				if (!selectedItem.CanInsertSubordinate)
				{
					return;
				}

				if (!mCostItemFactory.GetBranchDecision(e.SelectedObjects, false))
				{
					return;
				}
			}

			Filter filter = null;
			// When the selected item is already part of an assembly, the picker is filtered to
			// that assembly's UID, so only the same assembly can be chosen.
			if (selectedItem != null && selectedItem.IsCostItemAssemblyComponent)
			{
				filter = new Filter();
				filter.AddCondition("UID",
									Condition.OperatorType.EQUAL,
									selectedItem.CostItemAssemblyUID).IsLiteral = true;
			}
			SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(
				e.Job,
				CostItemAssemblyFactory.GetFactory(),
				false,
				e.ParentForm,
				filter) as SelectionRegister;

			if (register.Cancelled)
				return;
			CostItemAssembly selectedAssembly = register.SelectedRow as CostItemAssembly;
			if (selectedAssembly == null)
				return;
			// The employment is created first and then opened as a new record, with the selected
			// item as anchor and toSuperior as the insert-before flag.
			var employment = (CostItemAssemblyEmployment)BusinessObjectRequestManager.RequestWork(e.JobArray, CostItemAssemblyEmploymentFactory.GetFactory(), "CreateCostItemAssemblyEmployment", null, e.Job, selectedAssembly, selectedItem, toSuperior);
			if (employment != null)
			{
				ShowCostItemAssemblyEmploymentDialog(employment, selectedItem, toSuperior, true);
			}
		}

		/// <summary>
		/// Edits the employment of the first selected item. The root employed item must pass
		/// VerifyCanBeDeleted; otherwise the error is shown, with a details hint when details
		/// exist, and nothing is edited.
		/// </summary>
		private void HandleEditCostItemAssemblyEmployment(object sender, BusinessObjectActionEventArgs e)
		{
			CostItemAssemblyEmployment employment = GetSelectedCostItemAssemblyEmployments(e).FirstOrDefault();

			if (employment == null)
				return;

			CostItem costItem = employment.GetRootEmployedCostItem();

			try
			{
				costItem.VerifyCanBeDeleted();
			}
			catch (BusinessObjectDeleteException ex)
			{
				string userMessage = UIContent.CostItemAssemblyEmploymentErrorCannotEditInputs;
				if (ex.DetailedMessage != null)
				{
					userMessage += "  " + UIContent.ErrorShowDetails;
				}

				ErrorHandler.Instance.ShowError(userMessage, ex.DetailedMessage);
				return;
			}

			// The anchor is the next sibling with insert-before set. For the last sibling it is
			// the parent with insert-before cleared.
			CostItem parentOrSibling = costItem.Next;
			bool insertBefore = true;

			if (parentOrSibling == null)
			{
				parentOrSibling = (CostItem)costItem.Parent;
				insertBefore = false;
			}

			// The lock name combines the job code and the employment UID. A non-null message from
			// RequestTaskLock means another user holds it, and editing stops. The finally block
			// releases the lock even if the dialog throws.
			string lockName = string.Format("EditCostItemAssemblyEmployment_{0}_{1}", employment.JobAttachedTo.Code, employment.UID);

			string lockMessage = BusinessObjectFactory.RequestTaskLock(lockName);
			if (lockMessage != null)
			{
				string userMessage = string.Format(UIContent.CostItemAssemblyErrorAnotherUserEditingInputs, employment);
				ErrorHandler.Instance.ShowError(UIContent.Attention, userMessage, lockMessage);
				return;
			}

			try
			{
				ShowCostItemAssemblyEmploymentDialog(employment, parentOrSibling, insertBefore, false);
			}
			finally
			{
				BusinessObjectFactory.UnlockTask(lockName);
			}
		}

		private void ShowCostItemAssemblyEmploymentDialog(CostItemAssemblyEmployment employment, CostItem parentOrSibling, bool insertBefore, bool isNew)
		{
			// Runs against the opened record dialog to pass it the anchor and the insert-before
			// flag. The cast assumes GetRecordDialogType yields a
			// CostItemAssemblyEmploymentRecordDialog.
			var recordSetup = new Action<IRecordDialog>(x => ((CostItemAssemblyEmploymentRecordDialog)x).SetCostItem(parentOrSibling, insertBefore));
			var selectedObjects = new ArrayList(new[] { employment });
			DialogManager.Instance.ShowRecordDialog(employment.JobAttachedTo, employment.GetRecordDialogType(), selectedObjects, null, isNew, true, false, null, recordSetup);
		}

		/// <summary>
		/// Asks for confirmation first. If any employment has a root item with an editable fixed
		/// quantity driver, a Yes/No/Cancel prompt follows, with No as default: Yes converts
		/// employed items to fixed, No keeps them as they are, and Cancel aborts. Without such
		/// items, conversion stays true.
		/// </summary>
		private void HandleBreakCostItemAssemblyEmploymentLink(object sender, BusinessObjectActionEventArgs e)
		{
			var employments = GetSelectedCostItemAssemblyEmployments(e);

			if (!employments.Any())
			{
				return;
			}

			if (!BusinessObjectManager.Instance.GetConfirmationFromUser(UIContent.CostItemPromptBreakAssemblyLink, null))
			{
				return;
			}

			bool convertEmployedItemsToFixed = true;

			if (employments.Any(x => x.HasEmployedRootCostItemWithEditableFixedQuantityDriver))
			{
				string quantityDriverFixedText = UIContent.QuantityDriverDescriptionFixed;
				string quantityDriverSuperiorItemText  = UIContent.QuantityDriverDescriptionSuperiorCostItem;

				string prompt = string.Format(UIContent.CostItemAssemblyBreakLinkPromptQuantityDriver, quantityDriverFixedText, quantityDriverSuperiorItemText);
				using (var confirmBreak = new HDYesNoForm(ConfirmationOptions.YesNoCancel, 
					ConfirmationCode.No, 
					prompt, UIContent.Attention))
				{
					confirmBreak.ShowDialog(e.ParentForm);
					if (confirmBreak.ConfirmationResult.mCode == ConfirmationCode.Cancel)
					{
						return;
					}

					if (confirmBreak.ConfirmationResult.mCode == ConfirmationCode.No)
					{
						convertEmployedItemsToFixed = false;
					}
				}
			}

			CostItemAssemblyEmploymentFactory.GetFactory().RequestBreakEmploymentLinks(e.Job, employments, convertEmployedItemsToFixed);
		}

		/// <summary>
		/// Collects the distinct employment UIDs of the selected cost items, drops Guid.Empty, and
		/// looks each one up in the job. Example: UIDs [u1, u1, empty, u2] give the employments for
		/// u1 and u2.
		/// </summary>
		private CostItemAssemblyEmployment[] GetSelectedCostItemAssemblyEmployments(BusinessObjectActionEventArgs e)
		{
			return e.SelectedObjects.OfType<CostItem>()
				.Select(x => x.CostItemAssemblyEmploymentUID)
				.Distinct()
				.Where(x => !(Guid.Empty).Equals(x))
				.Select(x => CostItemAssemblyEmploymentFactory.GetFactory().GetCostItemAssemblyEmployment(e.Job, x))
				.ToArray();
		}

		private void HandleInsertResource(object sender, BusinessObjectActionEventArgs e)
		{
			// The pick register opens as a popup bound to the current view, which is cast to
			// GridView; without a view nothing happens.
			if (e.ActualView != null)
			{ // popup
				e.Controller.ShowPickRegister(e.Job, ResourceFactory.GetFactory(), (GridView)e.ActualView,
					false, true, e.SelectedObjects, null);
			}
		}

		private void HandleInsertAssembly(object sender, BusinessObjectActionEventArgs e)
		{
			if (e.ActualView != null)
			{ // popup
				e.Controller.ShowPickRegister(e.Job, ResourceAssemblyFactory.GetFactory(), (GridView)e.ActualView,
					false, true, e.SelectedObjects, null);
			}
		}

		/// <summary>
		/// Refused while the job's pay items are locked. Otherwise the confirmation text is
		/// assembled from resource strings around the selection's plural name, and on confirmation
		/// the static UnassignCostItems on this type is queued by name.
		/// </summary>
		private void RemovePayItemAssignment(object sender, BusinessObjectActionEventArgs e)
		{
			if (e.Job.PayItemLocked)
			{
				ErrorHandler.Instance.ShowError(UIContent.UnassignErrorMessage, UIContent.UnassignErrorDetails);
			}
			else
			{
				StringBuilder message = new StringBuilder(string.Format(UIContent.YouHaveOrdered, e.FirstObject.PluralReadableName));
				message.AppendFormat("{0}.", UIContent.VerbUnassigned);
				message.Append(UIContent.IsContinue);

				if (BusinessObjectManager.Instance.GetConfirmationFromUser(
					CostItemUnassignPayItemResponseCode,
					message.ToString(),
					e.FirstObject,
					true,
					true))
				{
					BusinessObjectFactory.RequestWork(e.JobArray, typeof(CostItemFactoryActionConsumer), "UnassignCostItems", true, false, "Unassign Cost Items", new object[] { e.Job, e.SelectedObjects });
				}
			}
		}

		/// <summary>
		/// Clears every item's pay item assignment inside one BatchHelper spanning the cost item
		/// and pay item factories.
		/// </summary>
		private static void UnassignCostItems(Job job, ArrayList costItems)
		{
			using (new BatchHelper(job, CostItemFactory.GetFactory(), PayItemFactory.GetFactory()))
			{
				foreach (CostItem costItem in costItems)
				{
					costItem.ClearPayItemAssignment(false);
				}
			}
		}

		/// <summary>
		/// SwapResourceEmployment runs twice. The first call, with a null item list, only collects
		/// matching cost items, so the user is prompted only if something would change. The queued
		/// call then passes the confirmed list and false in the sixth argument. The empty-result
		/// message depends on replaceDelta.
		/// </summary>
		internal void SwapResource(object sender, BusinessObjectActionEventArgs e)
		{
			Job job = e.Job;
			using (var resourceDialog = new SwapResourceDialog(job))
			{
				if (resourceDialog.ShowDialog(e.ParentForm) == DialogResult.OK)
				{
					Resource originalResource = resourceDialog.OriginalResource;
					Resource newResource = resourceDialog.NewResource;
					bool replaceDelta = resourceDialog.ReplaceDelta;
					bool applyDefaults = resourceDialog.UseDefaultValues;

					if (originalResource != null && newResource != null)
					{
						// In an assembly record dialog the dialog's assembly is passed along;
						// elsewhere null, or typeof(CostItemAssembly) in the queued call.
						var assembly = GetCostItemAssembly(e.ParentForm);
						// Only propmting if we find something to swap.
						ArrayList foundEmployments = CostItemFactory.GetFactory().SwapResourceEmployment(originalResource, newResource, replaceDelta, applyDefaults, true, true, null, assembly);
						if (foundEmployments.Count == 0)
						{
							if (replaceDelta)
							{
								ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageResourceEmploymentNotFound, null);
							}
							else
							{
								ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageNonUniqueResourceEmploymentNotFound, null);
							}
						}
						else
						{
							if (newResource != null)
							{
								// Any found item that fails VerifyEmployability with the new
								// resource aborts the whole swap, and the error lists each such
								// item.
								var employments = foundEmployments.OfType<CostItem>().Where(ci => !ci.VerifyEmployability(true, newResource));
								if (employments.Any())
								{
									ErrorHandler.Instance.ShowError(string.Format(UIContent.UtilizationDependentCostItemSwapResource, newResource.Code, originalResource.Code),
										string.Format(UIContent.UtilizationDependentCostItemSwapResourceDetails, newResource.Code, originalResource.Code, string.Join("\n", employments.Select(ci => ci.ToString()).ToArray())));
									return;
								}
							}

							// ConfirmSwap may shrink foundEmployments in place, so only the items
							// the user kept are queued. A null result means the user cancelled or
							// kept nothing.
							string affectedDescriptors = ConfirmSwap(job, foundEmployments, UIContent.SwapResourceConfirmationDialogPromptResource, UIContent.SwapResourceConfirmationDialogTitleResource, e.ParentForm);
							if (affectedDescriptors != null)
							{

								string work = BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(),
																									affectedDescriptors,
																									"Swap Resource",
																									originalResource.Code,
																									(newResource == null ? "" : newResource.Code));

								BusinessObjectFactory.RequestWork(new Job[] { job }, CostItemFactory.GetFactory(), "SwapResourceEmployment",
									true, false, work, new object[] { originalResource, newResource, replaceDelta, applyDefaults, true, false, foundEmployments, (object)assembly ?? typeof(CostItemAssembly) });
							}
						}
					}
					else
					{
						ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageResourceNotFound, null);
					}
				}
			}
		}

		/// <summary>
		/// Same two-pass pattern as SwapResource. The first SwapAssemblyEmployment call collects
		/// candidates, items failing VerifyEmployability with the new assembly abort the swap, and
		/// the narrowed list is queued.
		/// </summary>
		internal void SwapAssembly(object sender, BusinessObjectActionEventArgs e)
		{
			Job job = e.Job;
			using (var assemblyDialog = new SwapAssemblyDialog(job))
			{
				if (assemblyDialog.ShowDialog(e.ParentForm) == DialogResult.OK)
				{
					ResourceAssembly originalAssembly = assemblyDialog.OriginalAssembly;
					ResourceAssembly newAssembly = assemblyDialog.NewAssembly;
					bool replaceDelta = assemblyDialog.ReplaceDelta;
					bool applyDefaults = !assemblyDialog.UseDefaultValues;

					if (originalAssembly != null && newAssembly != null)
					{
						var assembly = GetCostItemAssembly(e.ParentForm);

						// Only propmting if we find something to swap.
						ArrayList foundEmployments = CostItemFactory.GetFactory().SwapAssemblyEmployment(originalAssembly, newAssembly, replaceDelta, true, applyDefaults, null, assembly);
						if (foundEmployments.Count == 0)
						{
							if (replaceDelta)
							{
								ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageResourceAssemblyEmploymentNotFound, null);
							}
							else
							{
								ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageNonUniqueResourceAssemblyEmploymentNotFound, null);
							}
						}
						else
						{
							var employments = foundEmployments.OfType<CostItem>().Where(ci => !ci.VerifyEmployability(true, newAssembly));
							if (employments.Any())
							{
								ErrorHandler.Instance.ShowError(string.Format(UIContent.UtilizationDependentCostItemSwapAssembly, newAssembly.Code, originalAssembly.Code),
									string.Format(UIContent.UtilizationDependentCostItemSwapAssemblyDetails, newAssembly.Code, originalAssembly.Code, string.Join("\n", employments.Select(ci => ci.ToString()).ToArray())));
								return;
							}


							string affectedDescriptors = ConfirmSwap(job, foundEmployments, UIContent.SwapResourceConfirmationDialogPromptAssembly, UIContent.SwapResourceConfirmationDialogTitleAssembly, e.ParentForm);
							if (affectedDescriptors != null)
							{
								bool[] responses = EmploymentFactory.GetFactory().GetAdjustEmployedAssemblyMemberQuantitiesResponse(newAssembly);

								bool adjust = (responses != null && responses.Length > 0)
									? responses[0] : false;

								string work = BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(),
																									affectedDescriptors,
																									"Swap Assembly",
																									originalAssembly.Code,
																									newAssembly.Code);

								BusinessObjectFactory.RequestWork(new Job[] { job }, CostItemFactory.GetFactory(), "SwapAssemblyEmployment",
									true, false, work, new object[] { originalAssembly, newAssembly, replaceDelta,
									false, applyDefaults, foundEmployments, (object)assembly ?? typeof(CostItemAssembly) });
							}
						}
					}
					else
					{
						ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageResourceAssemblyNotFound, null);
					}
				}
			}
		}

		/// <summary>
		/// One pass finds the employments of the chosen resource, the user narrows and confirms
		/// them, and the queued RemoveResourceEmployment call passes false in place of the search
		/// pass's true. RemoveUnique feeds replaceDelta, and KeepAssemblyMembers is inverted into
		/// applyDefaults.
		/// </summary>
		internal void RemoveResource(object sender, BusinessObjectActionEventArgs e)
		{
			Job job = e.Job;
			using (var resourceDialog = new RemoveResourceDialog(job))
			{
				if (resourceDialog.ShowDialog(e.ParentForm) == DialogResult.OK)
				{
					Resource originalResource = resourceDialog.OriginalResource;
					bool replaceDelta = resourceDialog.RemoveUnique;
					bool applyDefaults = !resourceDialog.KeepAssemblyMembers;

					if (originalResource != null)
					{
						var assembly = GetCostItemAssembly(e.ParentForm);

						// Only propmting if we find something to swap.
						ArrayList foundEmployments = CostItemFactory.GetFactory().RemoveResourceEmployment(originalResource, replaceDelta, applyDefaults, true, null, assembly);
						if (foundEmployments.Count == 0)
						{
							ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageResourceEmploymentNotFound, null);
						}
						else
						{
							string affectedDescriptors = ConfirmSwap(job, foundEmployments, UIContent.SwapResourceConfirmationDialogPromptRemoveResource, UIContent.SwapResourceConfirmationDialogTitleRemoveResource, e.ParentForm);
							if (affectedDescriptors != null)
							{
								string work = BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(),
																									affectedDescriptors,
																									"Remove Resource",
																									originalResource.Code);

								BusinessObjectFactory.RequestWork(new Job[] { job }, CostItemFactory.GetFactory(), "RemoveResourceEmployment", true, false, work, 
									new object[] { originalResource, replaceDelta, applyDefaults, false, foundEmployments, (object)assembly ?? typeof(CostItemAssembly) });
							}
						}
					}
					else
					{
						ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageResourceNotFound, null);
					}
				}
			}
		}

		/// <summary>
		/// Same flow as RemoveResource for a resource assembly, with RemoveUnique feeding
		/// replaceDelta.
		/// </summary>
		internal void RemoveAssembly(object sender, BusinessObjectActionEventArgs e)
		{
			Job job = e.Job;
			using (var assemblyDialog = new RemoveAssemblyDialog(job))
			{
				if (assemblyDialog.ShowDialog(e.ParentForm) == DialogResult.OK)
				{
					ResourceAssembly originalAssembly = assemblyDialog.OriginalAssembly;
					bool replaceDelta = assemblyDialog.RemoveUnique;

					if (originalAssembly != null)
					{
						var assembly = GetCostItemAssembly(e.ParentForm);

						// Only propmting if we find something to swap.
						ArrayList foundEmployments = CostItemFactory.GetFactory().RemoveAssemblyEmployment(originalAssembly, replaceDelta, true, null, assembly);
						if (foundEmployments.Count == 0)
						{
							ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageResourceAssemblyEmploymentNotFound, null);
						}
						else
						{
							string affectedDescriptors = ConfirmSwap(job, foundEmployments, UIContent.SwapResourceConfirmationDialogPromptRemoveAssembly, UIContent.SwapResourceConfirmationDialogTitleRemoveAssembly, e.ParentForm);
							if (affectedDescriptors != null)
							{
								string work = BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(),
																									affectedDescriptors,
																									"Remove Assembly",
																									originalAssembly.Code);

								BusinessObjectFactory.RequestWork(new Job[] { job }, CostItemFactory.GetFactory(), "RemoveAssemblyEmployment", true, false, work, 
									new object[] { originalAssembly, replaceDelta, false, foundEmployments, (object)assembly ?? typeof(CostItemAssembly) });
							}
						}
					}
					else
					{
						ErrorHandler.Instance.ShowError(UIContent.OperationAborted, UIContent.CostItemRegisterDialogMessageResourceAssemblyNotFound, null);
					}
				}
			}
		}

		/// <summary>
		/// The include dialog lets the user choose which items stay. On OK, affectedItems is
		/// overwritten in place with that choice, even if the later confirmation is cancelled. When
		/// formTitle is given, a second confirmation dialog must also be accepted. The result is
		/// null if either dialog is cancelled or no items remain; otherwise it is a log descriptor,
		/// for example "Cost Items 1.1, 2.3" for two items.
		/// </summary>
		private string ConfirmSwap(Job job, ArrayList affectedItems, string labelText, string formTitle, Form parentForm = null)
		{
			string descriptors = null;

			using (var includeDialog = new CostItemIncludeDialog())
			{
				includeDialog.CostItems = affectedItems;
				includeDialog.IncludeResourceUtilizationDependentCostItem = true;
				includeDialog.Init(job, CostItemFactory.GetFactory());

				if (includeDialog.ShowDialog(parentForm) == DialogResult.OK)
				{
					affectedItems.Clear();
					affectedItems.AddRange(includeDialog.CostItems);

					bool confirmed = affectedItems.Count > 0;

					if (confirmed && formTitle != null)
					{
						using (var dialog = new SwapResourceConfirmationDialog(affectedItems, labelText, formTitle))
						{
							confirmed = (dialog.ShowDialog(parentForm) == DialogResult.OK);
						}
					}

					if (confirmed)
					{
						if (affectedItems.Count > 1)
						{
							string wbsCodes = string.Join(", ", affectedItems.Cast<CostItem>().Select(ci => ci.WbsCode).ToArray());
							descriptors = "Cost Items " + wbsCodes;
						}
						else if (affectedItems.Count > 0)
						{
							descriptors = BusinessObjectFactory.ConstructLogDescriptor((CostItem)affectedItems[0]);
						}
					}
				}
			}

			return descriptors;
		}

		internal void HandleUpdateAssemblies(object sender, BusinessObjectActionEventArgs e)
		{
			HandleUpdateAssembliesCommon(e, false);
		}

		internal void HandleUpdateUniqueAssemblies(object sender, BusinessObjectActionEventArgs e)
		{
			HandleUpdateAssembliesCommon(e, true);
		}

		/// <summary>
		/// Scans every assembly employment of the job. In an assembly record dialog only
		/// employments whose cost item belongs to that assembly count; elsewhere only CBS items
		/// that are neither allocation distributions nor part of an assembly employment count.
		/// </summary>
		private void HandleUpdateAssembliesCommon(BusinessObjectActionEventArgs e, bool includeUnique)
		{
			var assembly = GetCostItemAssembly(e.ParentForm);

			List<AssemblyEmployment> assemblyEmployments = new List<AssemblyEmployment>();
			bool hasResourcePeriodAssemblyMembers = false;
			foreach (AssemblyEmployment employment in EmploymentFactory.GetFactory().GetBusinessObjects(e.Job).OfType<AssemblyEmployment>())
			{
				var costItem = employment.CostItem;
				// costItem is the same object as employment.CostItem, so the condition and the UID
				// check read one item.
				if ( (assembly != null) 
					|| (!employment.CostItem.IsAllocationDistribution && !employment.CostItem.IsCostItemAssemblyEmployment && employment.CostItem.IsCBSItem))
				{
					if (assembly != null)
					{
						if (!assembly.UID.Equals(costItem.CostItemAssemblyUID))
							continue;
					}
									
					// Maintenance labor employments and employments that cannot be deleted are
					// skipped. The | operator keeps non-delta employments always, and delta
					// (unique) ones only when includeUnique is true.
					if (!(employment is MaintenanceLaborAssemblyEmployment)
						&& employment.CanBeDeleted
						&& (!employment.IsDelta | includeUnique))
					{			
						// Employments with any member using resource periods are left out, and a
						// note about them is added to the confirmation message.
						if (employment.MemberEmployments.OfType<ResourceEmployment>().Any(employment_ => employment_.IsUsingResourcePeriods))
						{ // skip resource periods
							hasResourcePeriodAssemblyMembers = true;
							continue;
						}

						assemblyEmployments.Add(employment);
					}
				}
			}

			string updateMessage = includeUnique ? UIContent.AssemblyConfirmDefault : UIContent.AssemblyConfirmRefresh;
			if (hasResourcePeriodAssemblyMembers)
			{
				updateMessage += "\r\n\r\n" + UIContent.AssemblyUpdateResourcePeriodsNote;
			}

			// The OK/Cancel prompt defaults to Cancel. ConfirmSwap is then called with no title,
			// so only the include dialog appears, and the employments are cut down to those whose
			// cost item the user kept.
			if (DialogResult.OK == Utility.MessageBoxShow(e.ParentForm, updateMessage, UIContent.Attention, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
			{
				var affectedItems = new ArrayList(assemblyEmployments.Select(emp => emp.CostItem).Distinct().ToArray());
				string affectedDescriptors = ConfirmSwap(e.Job, affectedItems, null, null, e.ParentForm);
				if (affectedDescriptors == null)
					return;

				bool showDialog = true;

				var updatedEmployments = assemblyEmployments.Where(emp => affectedItems.Contains(emp.CostItem)).ToList();

				// present default values dialog
				if (includeUnique)
				{
					// For unique updates, the delta employments also go through
					// AssemblyUpdateDialog, and cancelling it stops the update.
					using (var dialog = new AssemblyUpdateDialog(new ArrayList(updatedEmployments.Where(employment => employment.IsDelta).ToArray())))
					{
						showDialog = (dialog.ShowDialog(e.ParentForm) == DialogResult.OK);
					}
				}

				if (showDialog)
				{
					bool adjust = GetAdjustEmployedAssemblyMemberQuantitiesResponse(e.Job, updatedEmployments);

					string subject = includeUnique ? "Update Assemblies including Unique" : "Update Assemblies";
					string logDetails = BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(), affectedDescriptors, subject);
					BusinessObjectFactory.RequestWork(new[] { e.Job }, mCostItemFactory, "UpdateAssemblyEmployments", true, false, logDetails, new object[] { e.Job, new ArrayList(updatedEmployments), adjust });
				}
			}
		}

		/// <summary>
		/// A stored user response wins. Otherwise the first employment whose assembly yields a
		/// response decides, and the default is false. A null list means every assembly employment
		/// of the job.
		/// </summary>
		private bool GetAdjustEmployedAssemblyMemberQuantitiesResponse(Job job, IEnumerable<AssemblyEmployment> assemblyEmployments)
		{
			bool adjust = false;

			bool[] responses = UserPreferences.GetUserResponse(CostItem.AdjustEmployedAssemblyMemberQuantityCode);
			if (responses == null || responses.Length == 0)
			{
				if (assemblyEmployments == null)
				{
					assemblyEmployments = EmploymentFactory.GetFactory().GetBusinessObjects(job).OfType<AssemblyEmployment>();						
				}

				foreach (AssemblyEmployment employment in assemblyEmployments)
				{

					responses = EmploymentFactory.GetFactory().GetAdjustEmployedAssemblyMemberQuantitiesResponse(employment.ResourceAssembly);
					if (responses != null && responses.Length > 0)
					{
						adjust = responses[0];
						break;
					}
				}
			}
			else
			{
				adjust = responses[0];
			}

			return adjust;
		}

		/// <summary>
		/// Returns the first assembly of a CostItemAssemblyRecordDialog, or null for any other form
		/// or when the dialog has no assemblies.
		/// </summary>
		private Parametric.CostItemAssembly GetCostItemAssembly(Form parentForm)
		{
			var asmDlg = parentForm as CostItemAssemblyRecordDialog;
			if (!(parentForm is CostItemAssemblyRecordDialog))
				return null;

			IEnumerable<CostItemAssembly> assmB = asmDlg.GetRecordDialogCostItemAssemblies();
			if (assmB == null)
			{
				return null;
			}

			return assmB.FirstOrDefault();
		}

		private bool IsPayItemRegisterDialog(Form parentForm)
		{
			return parentForm is PayItemDialog;
		}
		private bool IsPayItemRecordDialog(Form parentForm)
		{
			return parentForm is PayItemRecordDialog;
		}


		private bool IsPayItemDialog(Form parentForm)
		{
			return IsPayItemRegisterDialog(parentForm) || IsPayItemRecordDialog(parentForm);
		}

		/// <summary>
		/// Matches by substring of the form type's full name, so no compile-time reference to the
		/// quote services types is needed. A null form counts as not matching.
		/// </summary>
		private bool IsCompareAwardDialog(Form parentForm)
		{
			if (parentForm != null)
				return parentForm.GetType().FullName.IndexOf("TalvoNix.QuoteServices.GUI.CompareAward") > -1;
			return false;
		}

		private bool IsCostItemAssemblyDialog(Form parentForm)
		{
			return parentForm is CostItemAssemblyRecordDialog;
		}

	}
}
