using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.PayItemServices;
using TalvoNix.CostItemServices.GUI;


namespace TalvoNix.CostItemServices
{
	/// -----------------------------------------------------------------------------
	/// Class:    CostItemFactory
	/// <summary>
	/// Manages persistance and other services for <see cref="CostItem"/>s.
	/// </summary>
	public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
	{
		#region BusinessObjectFactory Implementation

		/// <summary>
		/// Gets a <see cref="CostItem"/> into a position appropriate to contain the <see cref="CostItem"/>(s)
		/// referenced within the given <see cref="ArrayList"/>.
		/// </summary>
		/// <param name="job">
		/// The <see cref="Job"/> into which the <see cref="CostItem"/>s will be inserted.
		/// </param>
		/// <param name="parentObjects">
		/// An <see cref="ArrayList"/> of potential parent objects produced by <see cref="BusinessObjectFactory.GetParentObjects"/>.
		/// </param>
		/// <param name="objects">
		/// A ArrayList of objects that might end up being inserted.
		/// </param>
		/// <param name="action">
		/// One or more action flags to indicate specific action taking place.
		/// </param>
		/// <param name="userResponses">
		/// Communicates user responses to insert.
		/// </param>
		/// <returns>
		/// True if objects are inserted, false if user chose to cancel.
		/// </returns>
		protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects,
			BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
		{
			try
			{
				bool useProgress = false;
				bool keepTakeOffQuantity = false;
				bool keepPayRules = false;
				bool keepDefaultProperties = true;
				bool adjustEmployedAssemblyMemberQuantities = false;
				bool changeCBS = false;

				CostItem jobRoot = GetRootCostItem(job);
				// Only the first entry of parentObjects is used as the proposed parent; a null or
				// empty list falls back to the job root.
				CostItem proposedParent = (parentObjects != null && parentObjects.Count > 0) ?
					(CostItem)parentObjects[0] : null;

				// Treat the job root as the parent if appropriate
				if (proposedParent == null)
				{
					proposedParent = jobRoot;
					parentObjects = new ArrayList { proposedParent };
				}
				else
				{
					// When several parents are offered and both a parent and an inserted item are
					// predefined, the insert goes under the job root instead of the first parent.
					if (parentObjects != null && parentObjects.Count > 1)
					{
						if (parentObjects.OfType<CostItem>().Any(ci => ci.IsPredefined))
						{
							if (objects.OfType<CostItem>().Any(ci => ci.IsPredefined))
							{
								proposedParent = jobRoot;
								parentObjects = new ArrayList { proposedParent };
							}
						}
					}
				}

				bool result = true;

				// A little sorting is useful in some instances...
				objects.Sort();

				// Assumes a non-empty list of one kind; the first element decides whether this is
				// a cost item copy or a resource employment.
				if (objects[0] is CostItem)
				{
					// Progress only makes sense when copying multiple CostItems
					useProgress = (3 <= objects.Count);

					if (useProgress == false)
					{
						// Look deeper as children often count
						int childTotal = 0;
						foreach (object obj in objects)
						{
							if (obj is CostItem)
							{
								childTotal += ((CostItem)obj).TotalChildCount;

								if (3 < childTotal)
								{
									useProgress = true;
									break;
								}
							}
						}
					}

					// Removes items whose ancestor is also selected, so a subtree is inserted once
					// through its root.
					RemoveChildren(objects);
					ValidatePayItemLocked(job, proposedParent, objects, action);

					// Captured before proposedParent is reassigned for moves and for each
					// reproducer below.
					CostItem constProposedParent = proposedParent;
					bool isMoveAction = DragDropHelper.IsActionActive(BusinessObjectFactory.InsertActionFlags.Move, action);
					if (isMoveAction)
					{
						// On a move the checks run against the parent of the drop target, while
						// constProposedParent keeps the original target for the predefined check
						// and the copy dialog.
						proposedParent = (CostItem)proposedParent.Parent;
					}

					bool hasMoveAction = isMoveAction;

					bool isDeltaCopy = false;
					bool hasQuantityToAdjust = false;
					bool includesdifferentjob = false;
					bool hasDifferentDefaultProperties = false;

					CostItem[] costItems = objects.OfType<CostItem>().ToArray();

					// A selection that mixes custom and predefined dependent items is refused
					// outside library jobs before any item is examined.
					if (!job.IsLibraryJob &&
						costItems.Any(ci => IsCustomDependentCostItem(ci)) &&
						costItems.Any(ci => IsPredefinedDependentCostItem(ci)))
					{
						if (UIHelper.IsUserInteractionAllowed)
						{
							ErrorHandler.Instance.ShowError(UIContent.OperationProhibited, GetSelectionContainsBothCustomAndPredefinedMessage(costItems));
						}

						result = false;
					}
					else
					{
						foreach (CostItem costItem in costItems)
						{
							// If we are copying a user-added required child, we MUST copy it to a required child. If we
							// do not, a CBS clash will occur. This policy can be revisited when the model/architecture
							// is officially required to allow such clashes. Since such a state would no longer
							// preserve the job CBS, those features will have to be changed significantly.
							// For this reason, this clash rulings have been changed to allow it.
							if (costItem.IsPredefined)
							{
								// Predefined items may be copied only onto a job item; on failure
								// the loop continues so every remaining item is still checked.
								if (DragDropHelper.IsActionActive(BusinessObjectFactory.InsertActionFlags.Move, action) == false)
								{
									if ((constProposedParent == null) || (constProposedParent.IsJobItem == false))
									{
										result = false;
										continue;
									}
								}

								if ((costItem.Parent != null) && DragDropHelper.IsActionActive(BusinessObjectFactory.InsertActionFlags.Copy, action))
								{
									if (IsCustomDependentCostItem(costItem))
									{
										if (CanCreateCustomDependentCostItem(job) == false)
										{
											if (UIHelper.IsUserInteractionAllowed)
											{
												ErrorHandler.Instance.ShowError(UIContent.OperationProhibited, GetCannotAddCustomBecausePredefinedExistMessage(job));
											}

											result = false;
										}
										else
										{
											isDeltaCopy = true;
										}
									}
									else if (IsPredefinedDependentCostItem(costItem) && (CanCreatePredefinedDependentCostItem(job) == false))
									{
										if (UIHelper.IsUserInteractionAllowed)
										{
											ErrorHandler.Instance.ShowError(UIContent.OperationProhibited, GetCannotAddPredefinedBecauseCustomExistMessage(job));
										}

										result = false;
									}
									else if (GetCostItemFromPredefinedId(job, (CostItem.PredefinedItemIds)costItem.PredefinedID) != null)
									{
										if (UIHelper.IsUserInteractionAllowed)
										{
											ErrorHandler.Instance.ShowError(UIContent.CostItemFactoryWarningCopyAbortedTitle,
												UIContent.CostItemCopyDependentAlreadyExists);
										}

										result = false;
									}
								}
							}
							else
							{
								// Any non-predefined item marks this as a delta copy, which
								// enables the CBS checks and the copy dialog below.
								isDeltaCopy = true;
							}
						}
					}

					ArrayList reproducers = new ArrayList();

					if (result && isDeltaCopy)
					{
						// The source job is taken from the first item only; the selection is
						// assumed to come from one job.
						Job targetJob = costItems[0].JobAttachedTo;

						// Adding a duplicate CostItem from a job that is not maintaining the CBS is allowed only
						// from the parent, otherwise all children would be copied as well. This creates clashes.
						if (job.IsMaintainingCBSStructure)
						{
							ArrayList tooHighLibraryMaintainLevelCostItems = new ArrayList();
							ArrayList costItemsAlreadyPresentInJob = new ArrayList();

							// block any attempt to copy an item with a CBS level greater than the LibraryMaintain level
							foreach (CostItem ci in costItems)
							{
								CostItem likeCostItem = null;

								// An item from this same job is rejected when its level is above
								// the maintained CBS level, or at that level for anything but a
								// move, because copying it would duplicate the protected
								// structure.
								if (((targetJob == job) && ((ci.Level < job.MaintainCBSLevel) || ((hasMoveAction == false) && (ci.Level <= job.MaintainCBSLevel)))))
								{
									// Both lists are kept sorted by BinarySearch and insertion at
									// ~index, so each item appears once and later searches stay
									// valid.
									int index = tooHighLibraryMaintainLevelCostItems.BinarySearch(ci);
									if (index < 0)
									{
										tooHighLibraryMaintainLevelCostItems.Insert(~index, ci);
									}
								}
								else if ((targetJob != job) && ((likeCostItem = ci.GetLikeCostItem(job)) != null))
								{
									int index = costItemsAlreadyPresentInJob.BinarySearch(likeCostItem);

									if (index >= 0)
									{
										continue;
									}

									costItemsAlreadyPresentInJob.Insert(~index, likeCostItem);
								}
								else if (ci.Level <= job.MaintainCBSLevel)
								{
									CostItem predefinedAncestor = null;

									// The loop body is empty on purpose: the increment clause
									// looks up the like item before stepping to the parent, so it
									// stops at the nearest ancestor that already has a counterpart
									// in this job.
									for (CostItem ancestor = (CostItem)ci.Parent;
										(ancestor != null) && (predefinedAncestor == null);
										predefinedAncestor = ancestor.GetLikeCostItem(job), ancestor = (CostItem)ancestor.Parent) { }

									if (predefinedAncestor != null)
									{
										int index = reproducers.BinarySearch(predefinedAncestor);

										if (index < 0)
										{
											reproducers.Insert(~index, predefinedAncestor);
										}
									}
								}
								else
								{
									int index = reproducers.BinarySearch(proposedParent);

									if (index < 0)
									{
										reproducers.Insert(~index, proposedParent);
									}
								}
							}

							// Level violations are reported first; clashes with existing items are
							// shown only when there are no level errors.
							if (tooHighLibraryMaintainLevelCostItems.Count > 0)
							{
								tooHighLibraryMaintainLevelCostItems.Sort();

								if (UIHelper.IsUserInteractionAllowed)
								{
									StringBuilder message = new StringBuilder();
									message.AppendFormat(UIContent.JobMaintainCBSStructureCopyCostItemsAbove, job.Code, job.MaintainCBSLevel);

									StringBuilder details = new StringBuilder();

									foreach (CostItem ci in tooHighLibraryMaintainLevelCostItems)
									{
										details.AppendFormat("{0} - {1} {2}\n", ci.ToString(), UIContent.CostItemFactoryCostItemLevel, ci.Level);
									}

									ErrorHandler.Instance.ShowError(UIContent.CostItemFactoryWarningCopyAbortedTitle, message.ToString(), details.ToString());
								}
								result = false;
							}
							else if (costItemsAlreadyPresentInJob.Count > 0)
							{
								costItemsAlreadyPresentInJob.Sort();

								if (UIHelper.IsUserInteractionAllowed)
								{
									StringBuilder message = new StringBuilder();
									message.AppendFormat(UIContent.JobMaintainCBSStructureCopyCostItemsIdentical, job.Code, targetJob.Code);
									message.AppendFormat(UIContent.JobMaintainCBSStructureDelete, job.Code);
									StringBuilder details = new StringBuilder();

									foreach (CostItem ci in costItemsAlreadyPresentInJob)
									{
										details.AppendFormat("{0}\n", ci.ToString());
									}

									ErrorHandler.Instance.ShowError(UIContent.CostItemFactoryWarningCopyAbortedTitle, message.ToString(), details.ToString());
								}
								result = false;
							}
						}
						else
						{
							// Without CBS maintenance the proposed parent is the only reproducer,
							// so all later checks run against it alone.
							reproducers.Add(proposedParent);
						}

						// The suspension, lock and budget checks run only within the same job or
						// when the target does not maintain CBS structure.
						if ((targetJob == job) || (job.IsMaintainingCBSStructure == false))
						{
							if (isMoveAction || DragDropHelper.IsActionActive(BusinessObjectFactory.InsertActionFlags.Paste, action))
							{
								// The copied CostItem must not become Suspended unless top-level Remove-CBS
								if (reproducers.OfType<CostItem>().Where(ci => ci.GetColumnBool("IsSuspended") || !ci.CostSource.IsDetail).Any())
								{
									result = ValidateSuspendCostItems(objects.OfType<CostItem>(), false, true);
								}

								// Target job must not be locked, allow for move to occur within the same locked job.
								if (result)
								{
									if (!OnIsMoveAllowed(targetJob, job,
										objects.OfType<ITrackable>(),
										reproducers.OfType<ITrackable>()))
									{
										result = false;
									}
									else
									{
										// Set only after the move is allowed, so OnCostItemsMoving
										// is raised only for moves that passed the lock check.
										changeCBS = true;
									}
								}
							}

							// Verify each of the reproducer CostItems...
							for (int i = 0; (i < reproducers.Count) && result; ++i)
							{
								proposedParent = (CostItem)reproducers[i];

								// check for progress on CostItem...
								if (proposedParent.HasBudgetChangeDetailsThatAreNotQuantityChanges)
								{
									ErrorHandler.Instance.ShowError(UIContent.CostItemFactoryWarningCopyAbortedTitle,
										UIContent.CostItemWithBudgetBecomesNonTerminal, proposedParent.ToString());

									result = false;
									break;
								}

								// A zero take-off quantity parent would suspend its new children;
								// this is refused if the parent or, on move or paste, any moved
								// item has a current budget.
								if (proposedParent.IsTakeOffQuantityZero)
								{
									if (proposedParent.HasCurrentBudget)
									{
										ErrorHandler.Instance.ShowError(UIContent.CostItemFactoryWarningCopyAbortedTitle,
											UIContent.CostItemWithBudgetBecomesSuspended, proposedParent.ToString());

										result = false;
										break;
									}
									else
									{
										if (isMoveAction || DragDropHelper.IsActionActive(BusinessObjectFactory.InsertActionFlags.Paste, action))
										{
											CostItem[] suspendedCostItems = costItems.Where(c => c.HasCurrentBudget).ToArray();

											if (suspendedCostItems.Length > 0)
											{
												ErrorHandler.Instance.ShowError(
													UIContent.CostItemFactoryWarningCopyAbortedTitle,
													UIContent.CostItemWithBudgetBecomesSuspended,
													string.Join("\r\n", suspendedCostItems.Select(c => c.ToString()).ToArray()));

												result = false;
												break;
											}
										}
									}
								}

								// look for a bid-qty level ci that has no child ci and no budget and not prelogable
								// dont display this error if it is the bid qty ci itself that is being copied
								if (proposedParent is UtilizationDependentCostItemBase || proposedParent.ChildCostItems.Length > 0)
								{
									continue;
								}

								if (proposedParent.IsOriginalBudgetLeaf == true)
								{
									result = (proposedParent.GetBranchDecisionShort());
								}
								else
								{
									CostSource currentCostSource = proposedParent.CostSource;
									bool hasEmployments = proposedParent.Employments.Count > 0;

									if (currentCostSource.IsDetail && hasEmployments)
									{
										result = (proposedParent.GetBranchDecisionShort());
									}
								}
							}
						}

						// If we really gotta haveit lets see about mo differences...
						if (result)
						{
							foreach (CostItem oldParent in reproducers)
							{
								foreach (CostItem newChild in objects)
								{
									// The flags are gathered once per reproducer and child pair
									// with different parents, and both loops stop early once all
									// three are set.
									if (oldParent != newChild.Parent)
									{
										if (!(includesdifferentjob == true))
										{
											if ((oldParent.JobAttachedTo != newChild.JobAttachedTo) || oldParent.IsDelta || newChild.GetIsDeltaRecursively())
											{
												includesdifferentjob = true;
											}
										}

										if (!(hasQuantityToAdjust == true) && (oldParent.Parent != null))
										{
											if (!newChild.QuantityDriver.IsFixed)
											{
												if (oldParent.JobAttachedTo != newChild.JobAttachedTo || oldParent.JobAttachedTo.PayItemLocked
													|| !newChild.QuantityDriver.IsPayItem)
												{
													// hasQuantityToAdjust is set only for a non-fixed quantity
													// driver when the jobs differ, the pay items are
													// locked or the driver is not pay item, and either
													// the jobs match or the parent job does not maintain
													// CBS.
													if (oldParent.JobAttachedTo == newChild.JobAttachedTo || !oldParent.JobAttachedTo.IsMaintainingCBSStructure)
													{
														hasQuantityToAdjust = true;
													}
												}
											}
										}

										if (!hasDifferentDefaultProperties && oldParent.Parent != null)
										{
											if (oldParent.JobAttachedTo == newChild.JobAttachedTo && oldParent.JobAttachedTo.IsMaintainingCBSStructure)
											{
												if (oldParent.HasDifferentDefaultProperties(newChild))
												{
													hasDifferentDefaultProperties = true;
													keepDefaultProperties = false;
												}
											}
										}

										if (includesdifferentjob & hasQuantityToAdjust & hasDifferentDefaultProperties)
										{
											break;
										}
									}
								}

								if (includesdifferentjob & hasQuantityToAdjust & hasDifferentDefaultProperties)
								{
									break;
								}
							}
						}
					}

					// First do the a quick check for selections needing options/warnings
					if (result)
					{
						// The copy dialog appears only for delta copies that raised a flag;
						// otherwise quantities, pay rules and default properties are all kept.
						if (isDeltaCopy && (hasQuantityToAdjust | includesdifferentjob | hasDifferentDefaultProperties))
						{
							using (CostItemCopyInformationDialog dialog =
								new CostItemCopyInformationDialog((CostItem)objects[0], isMoveAction ? constProposedParent : proposedParent,
									action, hasQuantityToAdjust, includesdifferentjob, hasDifferentDefaultProperties, keepDefaultProperties))
							{
								string prefName = dialog.Name;

								bool[] response = UserPreferences.GetUserResponse(prefName);

								bool responded = true;

								// A missing, empty or false saved response means the user has not
								// chosen never show again, so the dialog is shown.
								if (response == null || response.Length == 0 || (response.Length > 0 && response[0] == false))
								{
									dialog.NeverShowAgain = false;
									if (dialog.ShowDialog(GuiThreadInvoker.ActiveMainDialog) == DialogResult.Cancel)
									{
										result = false;
										responded = false;
									}
									else
									{
										UserPreferences.SaveUserResponse(prefName, dialog.NeverShowAgain);
									}
								}

								// The dialog's default choices apply even when it was not shown;
								// after a cancel the earlier values stay.
								if (responded)
								{
									keepTakeOffQuantity = dialog.KeepOriginalQuantities;
									keepPayRules = dialog.KeepOriginalPayRules;
									keepDefaultProperties = dialog.KeepOriginalDefaultProperties;
								}
							}
							if (DialogManager.Instance.ActiveMdiParent != null)
							{
								DialogManager.Instance.ActiveMdiParent.Refresh();
							}
						}
						else
						{
							keepTakeOffQuantity = true;
							keepPayRules = true;
							keepDefaultProperties = true;
						}
					}
				}
				else if ((objects[0] is Resource) || (objects[0] is ResourceAssembly) || (objects[0] is Employment))
				{
					//
					// Employing a resource/assembly
					//
					result = proposedParent.VerifyEmployability(objects.OfType<BusinessObject>().ToArray());

					if (result)
					{
						// Only an assembly, or an employment moving to another cost item or tied
						// to an assembly, needs the quantity question.
						if (objects[0] is ResourceAssembly ||
							(objects[0] is Employment &&
							((((Employment)objects[0]).ResourceAssembly != null) || (((Employment)objects[0]).CostItem != proposedParent))))
						{
							result = GetResourceEmploymentResponse(proposedParent, objects, out keepTakeOffQuantity, out adjustEmployedAssemblyMemberQuantities, action);
						}
					}
				}

				// Every key is added on each successful path, so consumers can read them without
				// checking; Add throws if the caller passes a table that already holds them.
				userResponses.Add("UseProgress", useProgress);
				userResponses.Add("KeepTakeOffQuantity", keepTakeOffQuantity);
				userResponses.Add("KeepPayRules", keepPayRules);
				userResponses.Add("KeepDefaultProperties", keepDefaultProperties);
				userResponses.Add(CostItem.AdjustEmployedAssemblyMemberQuantityCode, adjustEmployedAssemblyMemberQuantities);

				if (changeCBS == true)
				{
					OnCostItemsMoving(job);
				}

				return result;
			}
			catch (BusinessObjectException bobe)
			{
				if (UIHelper.IsUserInteractionAllowed)
				{
					ErrorHandler.Instance.ShowError(bobe.Message, bobe.DetailedMessage);
				}

				return false;
			}
		}

		/// <summary>
		/// Get user responses relevant to resource and assembly overall.
		/// </summary>
		/// <param name="parent">
		/// The parent into which the resource will be placed.
		/// </param>
		/// <param name="objects">
		/// ArrayList of resources/assemblies to be added.
		/// </param>
		/// <param name="keepQuantity">
		/// Parameter gives back the answer to the following user message.
		/// </param>
		/// <param name="adjustAssemblyMemberQuantity">
		/// Whether or not to adjust employed AssemblyMember quantities.
		/// </param>
		/// <param name="action">
		/// One or more action flags to indicate specific action taking place.
		/// </param>
		internal bool GetResourceEmploymentResponse(CostItem parent, ArrayList objects, out bool keepQuantity,
			out bool adjustAssemblyMemberQuantity, BusinessObjectFactory.InsertActionFlags action)
		{
			bool result = true;
			keepQuantity = false;
			adjustAssemblyMemberQuantity = false;
			bool hasCostDriversToAsk = false;
			string message = null;
			// Stops at the first employment whose driver needs asking; only employments from
			// another cost item build the prompt.
			for (int i = 0; (hasCostDriversToAsk == false) && (i < objects.Count); i++)
			{
				Employment objEmp = (objects[i] as Employment);
				if (objEmp != null && objEmp.CostItem != parent)
				{
					if (message == null)
					{
						string strAction = GetInsertActionVerb(action);
						string strWBSHeader = base.GetColumnInfo("WbsCode").CleanCaption;
						message = string.Format(UIContent.CostItemFactoryPromptInsertResourceEmployment,
							strAction, strWBSHeader, parent.ReadableWbsCode);
					}
					if ((objEmp is AssemblyEmployment) || objEmp.CostDriver.IsQuantity)
					{
						hasCostDriversToAsk = true;
					}
				}
			}
			if (message != null)
			{
				using (CostItemCopyInformationDialog dialog =
					new CostItemCopyInformationDialog(message.ToString(), false, hasCostDriversToAsk, false, false,
						false, true))
				{
					string prefName = dialog.Name;

					bool[] response = UserPreferences.GetUserResponse(prefName);

					bool responded = true;

					if (response == null || response.Length == 0 || (response.Length > 0 && response[0] == false))
					{
						dialog.NeverShowAgain = false;
						if (dialog.ShowDialog(GuiThreadInvoker.ActiveMainDialog) == DialogResult.Cancel)
						{
							result = false;
							responded = false;
						}
						else
						{
							UserPreferences.SaveUserResponse(prefName, dialog.NeverShowAgain);
						}
					}

					if (responded)
					{
						// When no cost driver needed asking, quantities are kept whatever the
						// dialog returns.
						keepQuantity = (!hasCostDriversToAsk || dialog.KeepOriginalQuantities);
					}
				}
				if (DialogManager.Instance.ActiveMdiParent != null)
				{
					DialogManager.Instance.ActiveMdiParent.Refresh();
				}
			}

			if (result)
			{
				// Check for saved response
				bool[] response = UserPreferences.GetUserResponse(CostItem.AdjustEmployedAssemblyMemberQuantityCode);

				if ((response != null) && (response.Length > 0))
				{
					adjustAssemblyMemberQuantity = response[0];
				}
				else
				{
					bool found = false;
					for (int i = 0; (!found) && (i < objects.Count); i++)
					{
						ResourceAssembly assembly = (objects[i] as ResourceAssembly);
						if (assembly == null)
						{
							Employment objEmp = (objects[i] as Employment);
							if (objEmp != null)
							{
								assembly = objEmp.ResourceAssembly;
							}
						}
						response = EmploymentFactory.GetFactory().GetAdjustEmployedAssemblyMemberQuantitiesResponse(assembly);
						if (response != null && response.Length > 0)
						{
							adjustAssemblyMemberQuantity = response[0];
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// All to ask all-important cost question right at the end during an Insert
		/// </summary>
		/// <param name="request">
		/// The column change request with all the column change info on ColumnChangeInfos
		/// </param>
		protected override void GetUserResponsesEx(ColumnChangeRequest request)
		{
			if (request.mColumnName == "TakeOffQuantity")
			{
				GetTakeOffQuantityChangingResponse(request);
				return;
			}

			if (request.mColumnName == "SecondaryUnitOfMeasureUID")
			{
				base.GetUnitOfMeasureConversionResponse(request, true);
				return;
			}

			if (request.mColumnName == "IsAllocationTypeQuantity")
			{
				GetResetAllocationQuantityResponse(request);
				return;
			}
		}

		private void GetResetAllocationQuantityResponse(ColumnChangeRequest request)
		{
			bool haveTrueProposedColumnChanges = request.mColumnChangeInfos.OfType<ColumnChangeInfo>().Any(x => true.Equals(x.mProposedValue));

			if (haveTrueProposedColumnChanges)
			{
				DialogResult response = UserInterface.Utility.MessageBoxShow(UIContent.CostItemAllocation_PromptOverwriteAllocationQuantity,
					UIContent.Attention, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

				request.SetUserResponse(CostItem.ResetAllocationQuantityWhenAllocatingByQuantity, response == DialogResult.Yes);
			}
		}

		internal void GetTakeOffQuantityChangingResponse(ColumnChangeRequest request)
		{
			CostItem costItemToModify = null;

			bool isMultipleCI = (request.ColumnChangeInfos.Count > 1);

			// Assumes at least one change info; the first one with a resolvable business object is
			// used as the representative change.
			ColumnChangeInfo singleChangeInfo = (ColumnChangeInfo)request.ColumnChangeInfos[0];
			BusinessObject boChanging = request.GetBusinessObject(singleChangeInfo);

			if ((boChanging == null) && isMultipleCI)
			{
				for (int i = 1; ((i < request.ColumnChangeInfos.Count) && (boChanging == null)); i++)
				{
					singleChangeInfo = (ColumnChangeInfo)request.ColumnChangeInfos[i];
					boChanging = request.GetBusinessObject(singleChangeInfo);
				}
			}

			// Work out which Cost Item is changing...
			costItemToModify = boChanging as CostItem;
			if (costItemToModify == null)
			{
				// Quantity of a CostItem can be changed by a PayItem change...
				PayItem payItem = boChanging as PayItem;
				// For a leaf pay item, the locked cost item is used when pay items are locked;
				// otherwise the first pay item driven cost item with a positive unit cost is used.
				if ((payItem != null) && payItem.IsLeaf)
				{
					if (payItem.JobAttachedTo.PayItemLocked)
					{
						costItemToModify = payItem.LockedCostItem;
					}
					else
					{
						foreach (CostItem costItem in payItem.CostItems)
						{
							if (costItem.QuantityDriver.IsPayItem && ((Quantity)costItem.UnitCost).StoredValue > 0)
							{
								costItemToModify = costItem;
								break;
							}
						}
					}
				}
			}

			if (costItemToModify != null)
			{
				// Are there costs to ask about modifying?...
				bool hasCosts = costItemToModify.HasCostsIncludingSuspended();
				bool hasChildren = (costItemToModify.Children.Count > 0);

				// The question is skipped entirely when there are neither costs nor children to
				// affect.
				if (hasCosts || hasChildren)
				{
					bool changeTotal = true;
					bool keepSubQuantities = true;

					// Gnarly logic determines how to respond...
					if (costItemToModify.IsJobItem)
					{
						changeTotal = false;
						keepSubQuantities = true;
					}
					else if (costItemToModify.PredefinedID == (int)CostItem.PredefinedItemIds.ForecastDetail)
					{
						changeTotal = false;
						keepSubQuantities = false;

						if (UIHelper.IsUserInteractionAllowed)
						{
							using (ForecastItemQuantityDecisionForm decisionDialog = new ForecastItemQuantityDecisionForm())
							{
								decisionDialog.ShowDialog(GuiThreadInvoker.ActiveMainDialog);
								changeTotal = decisionDialog.ChangeTotal;
							}
						}
					}
					else
					{
						bool isZeroQuantityChange = false;

						// Typically ignored!!! for Quoted items...
						if (singleChangeInfo.mProposedValue is Quantity)
						{
							// A change to or from zero quantity always changes the total and keeps
							// sub quantities, without asking.
							if ((((Quantity)singleChangeInfo.mProposedValue).StoredValue == 0) ||
								costItemToModify.IsTakeOffQuantityZero)
							{
								changeTotal = true;
								keepSubQuantities = true;
								isZeroQuantityChange = true;
							}
						}

						if (!isZeroQuantityChange && UIHelper.IsUserInteractionAllowed && UserPreferences.AskTotalCostQuestion)
						{
							if (costItemToModify.CostSource.IsQuote)
							{
								// Quotes only retrun cost answer, and no don't auto delete them...
								if (hasCosts && UIHelper.IsUserInteractionAllowed)
								{
									// The quote notice is queued on the GUI thread so it does not
									// interrupt the running column change.
									GuiThreadInvoker.BeginInvoke(new MethodInvoker(ShowQuotedQuantityChangeMessage));
								}
							}
							else
							{
								// If we are updating to Job from links, all decision are only made once per modification...
								if (BusinessObjectManager.Instance.IsUpdatingJobFromLinks && (this.CachedChangeTotalCostDecision != null))
								{
									changeTotal = (bool)this.CachedChangeTotalCostDecision;
									keepSubQuantities = (bool)this.CachedKeepSubQuantitiesDecision;
								}
								else
								{
									// Respond to normal Cost Item quantity changes...
									bool estCompletion = ((!hasCosts) && hasChildren && (BusinessObjectManager.Instance.IsUpdatingJobFromLinks == false));
									using (TotalCostDecisionForm dialog = new TotalCostDecisionForm(estCompletion))
									{
										dialog.ShowDialog(GuiThreadInvoker.ActiveMainDialog);
										keepSubQuantities = dialog.KeepSubordinates;
										// In completion estimate mode the total changes exactly
										// when sub quantities are not kept.
										changeTotal = estCompletion ? !keepSubQuantities : dialog.ChangeTotal;

										if (dialog.AlwaysChange == true)
										{
											UserPreferences.AskTotalCostQuestion = false;
										}
									}
								}
							}

							// Not potentially overriden by UserPreferences...
							if (BusinessObjectManager.Instance.IsUpdatingJobFromLinks)
							{
								if (this.CachedChangeTotalCostDecision == null)
								{
									this.CachedChangeTotalCostDecision = changeTotal;
									this.CachedKeepSubQuantitiesDecision = keepSubQuantities;
								}
							}
						}
					}

					request.SetUserResponse(CostItem.ChangeTotalCostWhenTakeOffQuantityChangesCode, changeTotal);
					request.SetUserResponse(CostItem.KeepSubordinateQuantityWhenUnitCostChangesCode, keepSubQuantities);
				}
			}
		}


		private void ShowQuotedQuantityChangeMessage()
		{
			ErrorHandler.Instance.ShowMessage(UIContent.CostItemQuotedChangeQuantity);
		}

		protected override bool IsOkToAskWhenChangingUnitOfMeasure(BusinessObject businessObject)
		{
			bool okToAsk = base.IsOkToAskWhenChangingUnitOfMeasure(businessObject);

			// The owning pay item is consulted only when the base class declines to ask.
			if (okToAsk == false)
			{
				CostItem costItem = businessObject as CostItem;
				if ((costItem != null) && costItem.IsOwnedByPayItem)
				{
					PayItem payItem = PayItemFactory.GetFactory().GetPayItem(costItem.JobAttachedTo, costItem.PayItemCreatorUID);
					if (payItem != null)
					{
						okToAsk = payItem.IsOkToAskWhenChangingUnitOfMeasure;
					}
				}
			}

			return okToAsk;
		}

		protected override bool IsOkToAskWhenChangingCurrency(BusinessObject businessObject)
		{
			bool okToAsk = base.IsOkToAskWhenChangingCurrency(businessObject);

			if (okToAsk == false)
			{
				CostItem costItem = businessObject as CostItem;
				if ((costItem != null) && costItem.IsOwnedByPayItem)
				{
					PayItem payItem = PayItemFactory.GetFactory().GetPayItem(costItem.JobAttachedTo, costItem.PayItemCreatorUID);
					if (payItem != null)
					{
						okToAsk = payItem.IsOkToAskWhenChangingCurrency;
					}
				}
			}

			return okToAsk;
		}

		/// <summary>
		/// Associate conversion factors with PayItems rather than CostItems, internal method!
		/// </summary>
		/// <param name="job">
		/// Job to verify the change in job foreign currency on.
		/// </param>
		/// <param name="factors">
		/// Conversion factors keyed by object UID.
		/// </param>
		///<returns>
		/// Factors keyed by any associated PayItems.
		///</returns>
		protected override Hashtable ModifyConversionFactors(Job job, Hashtable factors)
		{
			Hashtable payRuleFactors = null;

			// Swap CostItem UIDs with relevant PayItem UID...
			foreach (Guid costItemUID in factors.Keys)
			{
				CostItem costItem = GetCostItem(job, costItemUID);
				if ((costItem != null) && costItem.IsOwnedByPayItem)
				{
					PayItem payItem = PayItemFactory.GetFactory().GetPayItem(job, costItem.PayItemCreatorUID);
					if (payItem != null)
					{
						if (payRuleFactors == null)
						{
							// The table is cloned only when a pay item is found, so the caller's
							// table is never changed and is returned as is when nothing maps.
							payRuleFactors = (Hashtable)factors.Clone();
						}

						// The cost item key stays in the copy, so the factor is held under both
						// the cost item and its pay item UID.
						payRuleFactors[payItem.UID] = factors[costItemUID];
					}
				}
			}

			return payRuleFactors ?? factors;
		}
		protected internal ReproductionInfo SavedReproductionInfo { get { return mReproductionInfo; } }

		#endregion // BusinessObjectFactory Implementation
	}
}
