using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// This is an employment that places a resource assembly on a cost item. It owns one child
	/// employment per member, linked by ParentUID, scales them with its quantity, and flags any
	/// divergence from the assembly.
	/// </summary>
	public class AssemblyEmployment : Employment
	{
		/// <summary>
		/// This key stores whether the current quantity is kept when the employed assembly is
		/// replaced.
		/// </summary>
		public const string KeepQuantityWhenReplacingAssemblyCode = "KeepQuantityWhenReplacingAssembly"; //NOXLATE

		private ResourceAssembly mResourceAssembly;
		private BusinessObject.BusinessObjectUpdatedEventHandler mResourceAssemblyUpdatedHandler;
		private EventHandler<ViewColumnUpdatedEventArgs> mUnitOfMeasureColumnUpdatedHandler;
		private EventHandler<ViewColumnUpdatedEventArgs> mCurrencyColumnUpdatedHandler;

#region Constructors
		protected internal AssemblyEmployment()
		{
			IgnoreUpdateDefaultSetup = true;
		}

		protected internal AssemblyEmployment(Job job, object[] columnValues, EmploymentFactory factory)
			: base(job, columnValues, factory)
		{
			IgnoreUpdateDefaultSetup = true;
			// Rows loaded this way must already exist. New assembly employments come from the
			// other constructor.
			if (IsNew)
			{
				throw new System.ApplicationException("A new assembly employment was created using the columnValues constructor.  Use InsertAssembly instead!"); //NOXLATE
			}
			// A non-empty ResourceAssemblyUID must already have resolved mResourceAssembly at this
			// point. If no assembly is found, construction fails.
			if (ResourceAssemblyUID != Guid.Empty)
			{
				if (mResourceAssembly == null)
				{
					throw new ApplicationException("Unable to find specified Resource Assembly"); //NOXLATE
				}
				AddResourceAssemblyUpdatedHandler();
			}
		}

		protected internal AssemblyEmployment(Job job, ResourceAssembly assembly, double quantity, CostItem costItem, EmploymentFactory factory)
			: base(job, costItem, factory)
		{
			IgnoreUpdateDefaultSetup = true;
			if (assembly != null)
			{
				SetColumnValueDirect("ResourceAssemblyUID", assembly.UID); //NOXLATE
				mResourceAssembly = assembly;
			}
			// Init resets the quantity to 1, so the Quantity setter on the next line sees an old
			// value of 1 and not 0.
			mIsInitialized = false;
			Init(costItem, false);
			Quantity = (Quantity)CreateViewDependentValue("Quantity", quantity, ViewDependentValueType.Stored); //NOXLATE
			UpdateResourceUtilizationCount();
		}
#endregion Constructors

        protected virtual bool CanCreateChildrenOnUndo { get { return false; } }

		protected override void CreateChildren()
		{
			if (ResourceAssembly != null && CostItem != null)
			{
                // Undo restores member employments from the undelete info, so they are not
                // recreated unless a subclass allows it.
                if (CanCreateChildrenOnUndo || !BusinessObjectFactory.CurrentBusinessRequest.IsUndoRequest)
                {
                    // The factory flag can be temporarily overridden by SetResourceAssemblyUID for
                    // the length of one replacement.
                    bool adjustMemberQuantities = EmploymentFactory.GetFactory().mAdjustAssemblyMemberQuantities;
                    foreach (ResourceAssemblyMember member in mResourceAssembly.Members)
                    {
                        if (IsEmployable(member))
                        {
                            Resource resource = member.GetResource();
                            Employment employment = CostItem.InsertResource(resource, this);
                            if (employment != null)
                            {
                                SetMemberEmploymentQuantity(employment, member, adjustMemberQuantities);
                            }
                        }
                    }
                    OnSubjectUtilizationChanged(true);
                }
			}
			// This is cleared even when no members were created, so later updates run normally.
			IgnoreUpdateDefaultSetup = false;
			base.CreateChildren();
		}

		private void SetMemberEmploymentQuantity(Employment employment, ResourceAssemblyMember member, bool adjustMemberQuantities)
		{
			double quantity = Quantity.Value;
			employment.CostDriver = GetCostDriverForMemberEmployment(member);
			double quantityLessWaste = 0.0d;
			if (!employment.CostDriver.IsDuration)
			{
				if (employment.IsHourly)
				{
					// consider 1 actual work hour per qty to scale assembly well for hours based employment in you have a unit cost
					// however, if the assembly is being applied to a cost item with utilization counts, then we want to really set the actual work hours to reflect
					// the member's hour count otherwise heavily utilized members of the assembly would be expected to be off the job after 8 hours
					CostItem employedCostItem = CostItem;
					// On a utilization-dependent item, the member's own quantity is moved into
					// QuantityLessWaste, and quantity drops to 1 for the hour formulas below. For
					// example, a member quantity of 3 with a quantity of 2 gives a
					// QuantityLessWaste of 6.
					if (employedCostItem is UtilizationDependentCostItemBase)
					{
						quantityLessWaste = member.Quantity.Value * quantity;
						quantity = 1.0d;
					}
					else
					{
						quantityLessWaste = quantity;
					}
					// For example, a member quantity of 2 in an assembly quantity of 4, with a
					// take-off of 100 and a quantity of 1, gives 2 / 4 * 100 * 1 = 50 hours.
					// adjustMemberQuantities chooses between dividing Quantity objects and
					// dividing their raw values.
					if (employment.CostDriver.IsQuantity)
					{
						if (adjustMemberQuantities)
						{
							employment.ActualWorkHours = GetGoodValue(member.Quantity / mResourceAssembly.Quantity) * CostItem.TakeOffQuantity.Value * quantity;
						}
						else
						{
							employment.ActualWorkHours = GetGoodValue(member.Quantity.Value / mResourceAssembly.Quantity.Value) * CostItem.TakeOffQuantity.Value * quantity;
						}
					}
					else
					{
						if (adjustMemberQuantities)
						{
							employment.ActualWorkHours = GetGoodValue(member.Quantity / mResourceAssembly.Quantity) * quantity;
						}
						else
						{
							employment.ActualWorkHours = GetGoodValue(member.Quantity.Value / mResourceAssembly.Quantity.Value) * quantity;
						}
					}
				}
				// verify if adjustment is needed - if so adjust member quantity if it's per 
				else if (employment.CostDriver.IsQuantity)
				{
					if (adjustMemberQuantities)
					{
						quantityLessWaste = GetGoodValue(member.Quantity / mResourceAssembly.Quantity) * CostItem.TakeOffQuantity.Value * quantity;
					}
					else
					{
						quantityLessWaste = GetGoodValue(member.Quantity.Value / mResourceAssembly.Quantity.Value) * CostItem.TakeOffQuantity.Value * quantity;
					}
				}
				else
				{
					// Fixed and duration drivers scale the member quantity only by this
					// employment's quantity. For example, 3 × 2 = 6.
					quantityLessWaste = member.Quantity.Value * quantity;
				}
			}
			else 
			{
				quantityLessWaste = member.Quantity.Value * quantity;
			}
			employment.QuantityLessWaste = (Quantity)employment.CreateViewDependentValue("QuantityLessWaste", quantityLessWaste, ViewDependentValueType.Stored); //NOXLATE
			//The following needs to be set afterward since Quantity will do a full update and create resource employments, which is currently what we need to avoid.
			employment.SetColumnValueDirect("ResourceAssemblyUID", mResourceAssembly.UID); //NOXLATE
		}

		protected virtual CostDriver GetCostDriverForMemberEmployment(ResourceAssemblyMember member)
		{
			// Members on a utilization-dependent item are fixed, since utilization drives their
			// quantity. Otherwise the job's driver with the member's description is used.
			if (CostItem is UtilizationDependentCostItemBase)
			{
				return CostDriverFactory.GetFactory().GetFixedCostDriver(mJob);
			}
			return CostDriverFactory.GetFactory().GetCostDriver(mJob, member.CostDriver.Description);
		}

		protected override void Dispose()
		{
			mResourceAssembly = null;
			mResourceAssemblyUpdatedHandler = null;
			mUnitOfMeasureColumnUpdatedHandler = null;
			mCurrencyColumnUpdatedHandler = null;

			base.Dispose();
		}

		public override UndeleteInfo GetUndeleteInfo()
		{
			// Members are captured before deletion, so undo can restore them. Tag keeps the cost
			// item hours.
			ArrayList memberEmployments = MemberEmployments;
			BusinessObject[] deletedInfo = new BusinessObject[memberEmployments.Count];

			// only item level members are currently deleted
			for (int itemIndex = 0; itemIndex < memberEmployments.Count; itemIndex++)
			{
				deletedInfo[itemIndex] = (BusinessObject)memberEmployments[itemIndex];
			}

			return new UndeleteInfo(this, deletedInfo) { Tag = CostItem.Hours };
		}

		protected internal override void Init(CostItem costItem, bool afterClone)
		{
			using (new BatchHelper(mJob, mFactory))
			{
				SetCostItem(costItem, false);
				UpdateFieldsFromResourceAssembly(!afterClone);
				if (mResourceAssemblyUpdatedHandler == null)
				{
					AddResourceAssemblyUpdatedHandler();
				}

				// After a clone, the source's currency, cost driver, tags and quantity are kept.
				if (!afterClone)
				{
					ResetQuantity(costItem, true);
				}

				AccountUID = costItem.DefaultAccountUID;
				CostCurveUID = costItem.DefaultCostCurveUID;
				SetColumnValueDirect("DaysPerWeek", costItem.DaysPerPeriod); //NOXLATE
				SetColumnValueDirect("ShiftsPerDay", costItem.ShiftsPerDay); //NOXLATE
				// If this record has a row number, don't change it!
				if (IsNullColumn("RowNumber") || RowNumber < 0) //NOXLATE
				{
					RowNumber = ((EmploymentFactory)Factory).GetNextAvailableRowNumber(mJob, costItem);
				}

				mIsInitialized = true;
			}
		}

		protected override void Init()
		{
			mResourceAssembly = ResourceAssemblyFactory.GetFactory().GetResourceAssembly(mJob, ResourceAssemblyUID);
			mIsInitialized = !IsNew;
		}

		protected override void SetDefaultValues()
		{
			EmploymentType = (int)GetEmploymentType();
			UpdateResourceUtilizationCount();
			base.SetDefaultValues();
		}

		protected override object[] DeleteEx(object caller)
		{
			// These positions are read by PostDelete as args[0], args[1] and args[2]. Element 2
			// records whether any deleted member contributed to the man count.
			return new object[] { mResourceAssembly, CostItem, DeleteMemberEmployments() };
		}

		protected override void PostDelete(object caller, object[] args)
		{
			ResourceAssembly resourceAssembly = (ResourceAssembly)args[0];
			// Handlers are detached and counts recomputed only while the assembly itself survives.
			if (resourceAssembly != null && !resourceAssembly.IsDeleted)
			{
				RemoveResourceAssemblyUpdatedHandler(resourceAssembly);
				UpdateAssemblyUtilizationCount(resourceAssembly);
			}
			base.PostDelete(caller, args);
			CostItem costItem = (CostItem)args[1];
			// Man count and costs are refreshed only for detail-costed items.
			if (costItem != null && costItem.CostSource.IsDetail) 
			{
				if ((bool)args[2])
				{
					costItem.HandleManCountChanged(false);
				}
				SetCostsDirty(costItem);
			}
		}

		public override void UpdateResourceUtilizationCount()
		{
			UpdateAssemblyUtilizationCount(ResourceAssembly);
		}

		private void UpdateAssemblyUtilizationCount(ResourceAssembly assembly)
		{
			((EmploymentFactory)mFactory).UpdateTotalEmploymentQuantity(mJob, assembly);
		}

		public virtual double GetUtilizationHours()
		{
			return CostItem.HoursSummary;
		}

		private bool DeleteMemberEmployments()
		{
			bool manCountContributed = false;
			ArrayList memberEmployments = MemberEmployments;
			// Each member is deleted with this row as caller. The loop reports whether any of them
			// contributed to the man count.
			for (int ignoreUpdateManCountChanged = 0; ignoreUpdateManCountChanged < memberEmployments.Count; ignoreUpdateManCountChanged++)
			{
				if (((ResourceEmployment)memberEmployments[ignoreUpdateManCountChanged]).IsManCountContributor) 
				{
					manCountContributed = true;
				}

				((ResourceEmployment)memberEmployments[ignoreUpdateManCountChanged]).Delete(this, true);
			}
			return manCountContributed;
		}

		public ArrayList MemberEmployments
		{
			get
			{
				// A deleted row returns a shared empty list, which must not be modified. Otherwise
				// each call builds a new list.
				if (IsDeleted)
				{
					return BusinessObjectFactory.mEmptyArrayList;
				}

				return new ArrayList(Factory.GetBusinessObjects(mJob, "ParentUID", UID)); //NOXLATE
			}
		}

		private void AddResourceAssemblyUpdatedHandler()
		{
			// The delegates are created once and stored, so the same instances can later be
			// unsubscribed. Callers check for null first to avoid subscribing twice.
			if (mResourceAssemblyUpdatedHandler == null)
			{
				mResourceAssemblyUpdatedHandler = new BusinessObject.BusinessObjectUpdatedEventHandler(HandleResourceAssemblyUpdated);
				mUnitOfMeasureColumnUpdatedHandler = HandleUnitOfMeasureColumnUpdated;
				mCurrencyColumnUpdatedHandler = HandleCurrencyColumnUpdated;
			}

			if (mResourceAssembly != null)
			{
				mResourceAssembly.BusinessObjectUpdated += mResourceAssemblyUpdatedHandler;
				mResourceAssembly.UnitOfMeasureColumnUpdated += mUnitOfMeasureColumnUpdatedHandler;
				mResourceAssembly.CurrencyColumnUpdated += mCurrencyColumnUpdatedHandler;
			}
		}

		private void RemoveResourceAssemblyUpdatedHandler(ResourceAssembly resourceAssembly)
		{
			if (resourceAssembly != null && mResourceAssemblyUpdatedHandler != null)
			{
				resourceAssembly.BusinessObjectUpdated -= mResourceAssemblyUpdatedHandler;
				resourceAssembly.UnitOfMeasureColumnUpdated -= mUnitOfMeasureColumnUpdatedHandler;
				resourceAssembly.CurrencyColumnUpdated -= mCurrencyColumnUpdatedHandler;
			}
			// The fields are cleared so the next Add creates and attaches new delegates.
			mUnitOfMeasureColumnUpdatedHandler = null;
			mCurrencyColumnUpdatedHandler = null;
			mResourceAssemblyUpdatedHandler = null;
		}

		private bool mIsCloneToCallingUpdateDefaultSetup = true;

		public override Employment CloneTo(Job job, bool isMove, out bool cloned, CostItem costItem, bool keepTakeOffQuantity, bool adjustAssemblyQuantities)
		{
			AssemblyEmployment clonedAssemblyEmployment = null;
			try
			{
				// This clears the flag so that the inner CloneTo skips UpdateIsDelta. Delta is
				// computed here only after UpdateEmploymentQuantity has changed quantities. The
				// finally block restores the flag even if cloning throws.
				mIsCloneToCallingUpdateDefaultSetup = false;
				// don't doubly adjust man/equip counts on cloned item since CostItem.UpdateEmploymentQuantity will do this at the end anyway.
				costItem.IgnoreManEquipCountChanged = true;
				// call base to have CostItemUID set (which deals with employment record number)
				clonedAssemblyEmployment = (AssemblyEmployment)CloneTo(job, isMove, out cloned, "CostItemUID", costItem); //NOXLATE
				if (clonedAssemblyEmployment != null)
				{
					// update quantities/hours only after cost item record number is set which is used by employment
					costItem.UpdateEmploymentQuantity(this, clonedAssemblyEmployment, keepTakeOffQuantity, adjustAssemblyQuantities);
					if (keepTakeOffQuantity || adjustAssemblyQuantities) // mark as dirty since it was changed
					{
						clonedAssemblyEmployment.UpdateIsDelta();
					}
				}
			}
			finally
			{
				mIsCloneToCallingUpdateDefaultSetup = true;
				costItem.IgnoreManEquipCountChanged = false;
			}
			return clonedAssemblyEmployment;
		}

		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			// The assembly is copied into the target job first, so the cloned employment can find
			// it by UID.
			if (mResourceAssembly != null && mResourceAssembly.GetLikeInstance(job, newParent) == null)
			{
				mResourceAssembly.CloneTo(job, isMove);
			}
			// isMove is passed as false so the base does not delete the source. The source is
			// deleted below, only after its members have been cloned.
			AssemblyEmployment clonedAssemblyEmployment = (AssemblyEmployment)base.CloneTo(job, false, out cloned, parentColumnName, newParent);

			if (newParent is ResourceEmployment)
			{
				clonedAssemblyEmployment.CostItemUID = ((ResourceEmployment)newParent).CostItemUID;
			}

			if (cloned)
			{
				clonedAssemblyEmployment.mResourceAssembly = ResourceAssemblyFactory.GetFactory().GetResourceAssembly(job, clonedAssemblyEmployment.ResourceAssemblyUID);
				// A RowNumber of -1 makes Init allocate a fresh row number for the target cost
				// item.
				clonedAssemblyEmployment.SetColumnValueDirect("RowNumber", -1); //NOXLATE
				clonedAssemblyEmployment.Init(clonedAssemblyEmployment.CostItem, true);
				if (clonedAssemblyEmployment.CostItem is UtilizationDependentCostItemBase)
				{
					clonedAssemblyEmployment.ResetQuantity();
				}
				else
				{
					// The stored value is copied, not the view-dependent one.
					// Utilization-dependent items reset instead, because their quantity comes from
					// subject utilization.
					clonedAssemblyEmployment.Quantity = (Quantity)CreateViewDependentValue("Quantity", Quantity.StoredValue, ViewDependentValueType.Stored); //NOXLATE
				}
				clonedAssemblyEmployment.UpdateResourceUtilizationCount();

				//And now the sub-members...
				try
				{
					if (isMove)
					{
						IgnoreUpdateDefaultSetup = true;
					}
					ArrayList memberEmployments = MemberEmployments;
					// Sorting keeps the cloned members in the same relative order as the source.
					memberEmployments.Sort();
					foreach (ResourceEmployment Child in memberEmployments)
					{
						bool clonedChild;
						Child.CloneTo(job, isMove, out clonedChild, "ParentUID", clonedAssemblyEmployment); //NOXLATE
					}
					clonedAssemblyEmployment.OnSubjectUtilizationChanged(true);
					clonedAssemblyEmployment.RefreshUnitCost();
					clonedAssemblyEmployment.IgnoreUpdateDefaultSetup = false;
					if (mIsCloneToCallingUpdateDefaultSetup)
					{
						// when not called by CloneTo with a different quantity or quantity less waste, update bold status now.
						clonedAssemblyEmployment.UpdateIsDelta();
					}
					clonedAssemblyEmployment.SetCostsDirty();
					if (isMove)
					{
						try
						{
							Delete();
						}
						catch (BusinessObjectDeleteException)
						{
						} // Eat any exception here, since we already determined it was OK to move it...
					}
				}
				finally
				{
					if (isMove)
					{
						IgnoreUpdateDefaultSetup = false;
					}
				}
			}
			return clonedAssemblyEmployment;
		}

		protected override void OnCloneOverwrite()
		{
			if (mResourceAssembly != null)
			{
				RemoveResourceAssemblyUpdatedHandler(mResourceAssembly);
			}
			base.OnCloneOverwrite();
		}

		/// <summary>
		/// Clicking the information icon in the resource grid for an assembly should brighten the "Resource Assembly Edit" button.
		/// Clicking this button should open the "Resource Assembly Editor Form" with the variables populated from the employment clicked on.
		/// </summary>
		public override BusinessObject GetRecordDialogBusinessObject()
		{
			return ResourceAssemblyFactory.GetFactory().GetResourceAssembly(mJob, ResourceAssemblyUID);
		}

		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// These member-level columns show blank on the assembly row.
			if ((columnName == "ResourceUID") || //NOXLATE
				(columnName == "CostDriverUID") || //NOXLATE
				(columnName == "CostCurveUID") || //NOXLATE
				(columnName == "Scale1Composite") || //NOXLATE
				(columnName == "Scale2Composite") || //NOXLATE
				(columnName == "Scale3Composite") || //NOXLATE
				(columnName == "WorkHours") || //NOXLATE
				(columnName == "PayHours") || //NOXLATE
				(columnName == "WorkersCompOverrideUID") || //NOXLATE
				(columnName == "GeographicAreaUID") || //NOXLATE
				(columnName == "WorkersCompRate") || //NOXLATE
				(columnName == "WastePercent") || //NOXLATE
				(columnName == "QuantityLessWaste")) //NOXLATE
			{
				return null;
			}

			// Apply to Utilization Dependent cost item only (like elevators). We don't want other employments to be able to control the assembly. 
			if (columnName == "SubjectUtilization" || columnName == "AddOnQuantity")
			{
				if (!(CostItem is UtilizationDependentCostItemBase))
					return null;
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// Apply to Utilization Dependent cost item only (like elevators). We don't want other employments to be able to control the assembly. 
			bool isReadOnly = ((columnName != "RowNumber") && //NOXLATE
				           (columnName != "ResourceAssemblyUID") && //NOXLATE
				           (columnName != "CurrencyUID") && //NOXLATE
				           !(columnName == "Quantity" && !(CostItem is UtilizationDependentCostItemBase)) &&
					       !(columnName == "AddOnQuantity" && (CostItem is UtilizationDependentCostItemBase))
					      );
			if (!isReadOnly)
			{
				isReadOnly = (base.IsColumnReadOnly(columnName, inputSource));
			}
			return isReadOnly;
		}

		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			bool result = base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
			if (result)
			{
				if (columnName == "ResourceAssemblyUID") //NOXLATE
				{
					Guid guid = Guid.Empty;
					// An empty assembly UID is always rejected.
					if (guid.Equals(proposedValue))
					{
						result = false;
					}
					else
					{
                        Guid proposedAssemblyUID = (Guid)proposedValue;
						Guid assemblyUID = ResourceAssemblyUID;
                        if (assemblyUID != Guid.Empty && proposedAssemblyUID != Guid.Empty && assemblyUID != proposedAssemblyUID)
						{
                            ResourceAssembly originalAssembly = ResourceAssembly;
                            ResourceAssembly newResourceAssembly = ResourceAssemblyFactory.GetFactory().GetResourceAssembly(mJob, proposedAssemblyUID);

                            if (originalAssembly != null && newResourceAssembly != null)
                            {
                                if (!CostItem.VerifyEmployability(BusinessObjectFactory.IsBusinessObjectThread, newResourceAssembly))
                                {
                                    // scope increases where item is not already partially assembly employable
                                    result = false;
                                }
                                else if (!BusinessObjectFactory.IsBusinessObjectThread && 
                                    !(CostItem is UtilizationDependentCostItemBase))
								{
                                    using (EmployedAssemblyReplacementForm dlg = new EmployedAssemblyReplacementForm(originalAssembly.Code, newResourceAssembly.Code))
									{
                                        //Next time, we won't ask if...
                                        string prefName = dlg.Name;
                                        bool[] cachedResponse = UserPreferences.GetUserResponse(prefName);
                                        bool gotoHandler = true;
                                        // The dialog appears unless the first stored response is
                                        // true. A missing or empty response counts as asking
                                        // again.
                                        if ((cachedResponse == null) || (cachedResponse.Length == 0) || ((cachedResponse.Length >= 1) && !cachedResponse[0]))
                                        {
                                            //See if the user wants to ask this question.
                                            dlg.NeverAskAgain = false;
                                            // On cancel, the change is rejected and no response is
                                            // saved.
                                            if (dlg.ShowDialog() == DialogResult.Cancel)
                                            {
                                                //If the user cancels in a handler, we don't want to save their response...
                                                result = false;
                                                gotoHandler = false;
                                            }
                                            else
                                            {
                                                UserPreferences.SaveUserResponse(prefName, dlg.NeverAskAgain);
                                            }
                                        }
                                        // The keep-quantity choice is saved whenever the change
                                        // wasn't cancelled, under the key that
                                        // SetResourceAssemblyUID(Guid) reads.
                                        if (gotoHandler)
                                        {
                                            UserPreferences.SaveUserResponse(KeepQuantityWhenReplacingAssemblyCode, dlg.KeepExistingQuantity);
                                        }
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		private void HandleResourceAssemblyUpdated(BusinessObjectUpdatedEventArgs args)
		{
			try
			{
				bool isDeltaChanged = false;
				ResourceAssembly resourceAssembly = args.UpdatedObject as ResourceAssembly;

				// Although only the Code and Description columns have a primary tie to the Resource record, we keep them
				// in sync via an update to avoid YAB.  These are the only columns users are allowed to edit for an employment record.
				if (args.Contains("Code"))
				{
					Code = resourceAssembly.Code;
				}
				if (args.Contains("Description"))
				{
					Description = resourceAssembly.Description;
				}

				// special conversions processed by serialization listeners
				if (args.Contains("UnitOfMeasureUID")) //NOXLATE
				{
					UnitOfMeasureUID = resourceAssembly.UnitOfMeasureUID;
				}

				if (args.Contains("AlternateUnitOfMeasureUID")) //NOXLATE
				{
					AlternateUnitOfMeasureUID = resourceAssembly.AlternateUnitOfMeasureUID;
				}

				// Keep in "Resource Billing Rates" dialog opened, but continue to process other Assembly changes.
				if (args.IsChanged("CurrencyUID"))
				{
					// The currency follows the assembly only while this row still has the
					// assembly's old currency. Otherwise the override is kept and the deviation
					// recomputed.
					object oldValue = args.GetOldValue("CurrencyUID");
					if (this.CurrencyUID.Equals(oldValue))
					{
						CurrencyUID = resourceAssembly.CurrencyUID;
					}
					else
					{
						isDeltaChanged = true;
					}
				}

				if (isDeltaChanged)
					UpdateIsDelta();
			}
			catch (Exception e)
			{
				LogManager.Log(e);
				// The exception is logged here and then still propagates to the caller.
				throw;
			}
		}

		private void HandleUnitOfMeasureColumnUpdated(object sender, ViewColumnUpdatedEventArgs e)
		{
			// Only events from this row's own assembly are acted on. Refresh-only events change no
			// values.
			if ((ResourceAssembly)sender == mResourceAssembly)
			{
				if (!e.RefreshOnly)
				{
					ConvertUnitOfMeasureDependentColumnValues(this, e.Factor);
				}
			}
		}

		protected override ArrayList GetUnitOfMeasureLinkedObjects()
		{
			return base.GetUnitOfMeasureLinkedObjects();
		}

		private void HandleCurrencyColumnUpdated(object sender, ViewColumnUpdatedEventArgs e)
		{
			if ((ResourceAssembly)sender == mResourceAssembly)
			{				
				if (!e.RefreshOnly)
				{
					ConvertCurrencyDependentColumnValues(this, e.Factor);
				}
			}
		}

		protected override ArrayList GetCurrencyLinkedObjects()
		{
			return base.GetCurrencyLinkedObjects();
		}

		protected override void SetResourceAssemblyUID(Guid uid)
		{
			bool keepQuantity = false;
            if (!(CostItem is UtilizationDependentCostItemBase))
            {
                //because having to answer this question for every instance is cumbersome.
                object response = BusinessObjectFactory.GetUserResponse(KeepQuantityWhenReplacingAssemblyCode);
				// With no stored response, the quantity is kept. A utilization-dependent item
				// never keeps it.
				keepQuantity = (response == null || (bool)response);
            }
            // Only a stored value of exactly true enables adjustment. Null or a non-bool value
            // counts as false.
            bool adjustMemberQuantities = true.Equals(BusinessObjectFactory.GetUserResponse(CostItem.AdjustEmployedAssemblyMemberQuantityCode));

			SetResourceAssemblyUID(uid, keepQuantity, adjustMemberQuantities, false);
		}

		/// <summary>
		/// This function assumes you have already set the row number!!
		/// </summary>
		internal void Update(bool adjustMemberQuantities)
		{
			IgnoreUpdateDefaultSetup = true;
			CostItem.IgnoreManEquipCountChanged = true;
			UpdateFieldsFromResourceAssembly(true);
			// Employments and members are paired by position after sorting both by RowNumber, not
			// by resource. The i-th employment is repointed to the i-th member's resource.
			ResourceEmployment[] memberEmploymentsInRowNumberOrder = new ArrayList(MemberEmployments).Cast<ResourceEmployment>().OrderBy(e => e.RowNumber).ToArray();
			ResourceAssemblyMember[] assemblyMembersInRowNumberOrder = mResourceAssembly.Members.Cast<ResourceAssemblyMember>().OrderBy(e => e.RowNumber).ToArray();
			for (int i = 0; i < assemblyMembersInRowNumberOrder.Length; i++)
			{
				ResourceAssemblyMember member = assemblyMembersInRowNumberOrder[i];
				ResourceEmployment memberEmployment = i < memberEmploymentsInRowNumberOrder.Length ? memberEmploymentsInRowNumberOrder[i] : null;
				if (memberEmployment != null)
				{
					memberEmployment.Update(member.GetResource().UID);
				}
				else if (IsEmployable(member)) // actually insert member when new and employable
				{
					memberEmployment = (ResourceEmployment)CostItem.InsertResource(member.GetResource(), this);
				}
				if (memberEmployment != null)
				{
					SetMemberEmploymentQuantity(memberEmployment, member, adjustMemberQuantities);
				}
			}
			// Employments beyond the member count have no member left to pair with and are
			// deleted.
			for (int i = assemblyMembersInRowNumberOrder.Length; i < memberEmploymentsInRowNumberOrder.Length; i++)
			{
				memberEmploymentsInRowNumberOrder[i].Delete();
			}
			IgnoreUpdateDefaultSetup = false;
			UpdateIsDelta();
			CostItem.IgnoreManEquipCountChanged = false;
			UpdateResourceUtilizationCount();
			CostItem.HandleManCountChanged(false);
		}

		internal void SetResourceAssemblyUID(Guid uid, bool keepQuantity, bool adjustMemberQuantities, bool force)
		{
			// Undo restores the old member employments through the registered work requests, so
			// nothing is rebuilt here.
			if (BusinessObjectFactory.CurrentBusinessRequest.IsUndoRequest)
			{
				return;
			}

			// The factory-wide flag is swapped for this call and restored in finally.
			// CreateChildren reads it through the factory, not through a parameter.
			bool adjustAssemblyMemberQuantities = ((EmploymentFactory)mFactory).mAdjustAssemblyMemberQuantities;
			try
			{
				((EmploymentFactory)mFactory).mAdjustAssemblyMemberQuantities = adjustMemberQuantities;
				ResourceAssembly oldAssembly = mResourceAssembly;
				double oldQuantity = Quantity.Value;
				// The snapshot must be taken before DeleteMemberEmployments below. Otherwise the
				// undo request would have nothing to restore.
				UndeleteInfo undeleteInfo = GetUndeleteInfo();

				if (SetColumnValueDirect("ResourceAssemblyUID", uid) || force) //NOXLATE
				{
					IgnoreUpdateDefaultSetup = true;
					// don't update cost item man/equip count for every member - once at the end is sufficient
					CostItem.IgnoreManEquipCountChanged = true;

					RemoveResourceAssemblyUpdatedHandler(oldAssembly);
					bool manCountContributed = DeleteMemberEmployments();

					mResourceAssembly = ResourceAssemblyFactory.GetFactory().GetResourceAssembly(mJob, ResourceAssemblyUID);
					UpdateFieldsFromResourceAssembly(!IsDelta);
					AddResourceAssemblyUpdatedHandler();

					if (!keepQuantity || oldAssembly == null)
					{
						ResetQuantity();
					}
					else
					{
						// The old quantity is resubmitted only when the new assembly's quantity is
						// not compatible with the old assembly. The members were deleted, so none
						// of them are scaled here.
						if (!mResourceAssembly.Quantity.IsCompatible(oldAssembly))
						{
							Quantity = (Quantity)CreateViewDependentValue("Quantity", oldQuantity, ViewDependentValueType.Stored); //NOXLATE
						}

						// Note: no need to send the callback down to the employees when keeping the quantity.  Members will have been deleted and
						// then the creation callbacks will be called.  The typical update callbacks occur when the quantity is updated using
						// the Quantity property.
					}

					CreateChildren();
					UpdateIsDelta();
					// restore and update cost item man/equip count once
					CostItem.IgnoreManEquipCountChanged = false;

					UpdateResourceUtilizationCount();

					// Will need to handle possible change to CostItem.
					bool manCountQuantityCountChanged = false;
					// The man count changes when either the deleted members or the newly created
					// ones contribute to it. HandleManCountChanged is called once for both cases.
					if (!manCountContributed)
					{
						ArrayList memberEmployments = MemberEmployments;
						for (int i = 0; !manCountQuantityCountChanged && i < memberEmployments.Count; i++)
						{
							if (((ResourceEmployment)memberEmployments[i]).IsManCountContributor)
							{
								manCountQuantityCountChanged = true;
							}
						}
					}
					if (manCountContributed || manCountQuantityCountChanged)
					{
						CostItem.HandleManCountChanged(false);
					}
					if (oldAssembly != null && oldAssembly != ResourceAssembly)
					{
						UpdateAssemblyUtilizationCount(oldAssembly);
					}

					// Undo requests are registered only when the current column change is not
					// itself an undo. They restore the snapshot and run Delete on this object, and
					// both are tied to the current request UID.
					if (BusinessObjectFactory.CurrentColumnChangeRequest != null && BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
					{
						ArrayList undeleteInfos = new ArrayList(new object[] { undeleteInfo });
						IRequest restoreDeletedObjectsRequest = BusinessObjectFactory.GetWorkRequest(
							new Job[] { mJob }, mFactory, "RestoreDeletedObjects", false, true, false, false, "Change employed assembly", null, new object[] { undeleteInfos });

						IRequest deleteItemsRequest = BusinessObjectFactory.GetWorkRequest(
							new Job[] { mJob }, this, "Delete", false, true, false, false, "Change employed assembly", null);

						((BusinessObjectWorkRequest)restoreDeletedObjectsRequest.Data).UndoOfRequestUID = BusinessObjectFactory.CurrentRequest.UID;
						((BusinessObjectWorkRequest)deleteItemsRequest.Data).UndoOfRequestUID = BusinessObjectFactory.CurrentRequest.UID;

						mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, restoreDeletedObjectsRequest);
						mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, deleteItemsRequest);
					}
				}
			}
			finally
			{
				((EmploymentFactory)mFactory).mAdjustAssemblyMemberQuantities = adjustAssemblyMemberQuantities;
			}
		}

		private void UpdateFieldsFromResourceAssembly(bool updateTags)
		{
			SetColumnValueDirect("Code", mResourceAssembly.Code); //NOXLATE
			SetColumnValueDirect("Description", mResourceAssembly.Description); //NOXLATE
			SetColumnValueDirect("UnitOfMeasureUID", mResourceAssembly.UnitOfMeasureUID); //NOXLATE
			SetColumnValueDirect("AlternateUnitOfMeasureUID", mResourceAssembly.AlternateUnitOfMeasureUID); //NOXLATE

			SetColumnValueDirect("ResourceType", mResourceAssembly.ReadableName); //NOXLATE
			// Without updateTags, currency, cost driver and user tags are kept, so customized rows
			// stay as they are. Code, description, units and type always follow the assembly.
			if (updateTags)
			{
				// only update these if there are no overrides and if this isn't modified

				SetColumnValueDirect("CurrencyUID", mResourceAssembly.CurrencyUID); //NOXLATE
				// The assembly row itself always uses the fixed cost driver.
				this.CostDriver = TalvoNix.ResourceServices.CostDriverFactory.GetFactory().GetFixedCostDriver(mJob);
				SetColumnValueDirect("UserTag1UID", mResourceAssembly.Tag1UID); //NOXLATE
				SetColumnValueDirect("UserTag2UID", mResourceAssembly.Tag2UID); //NOXLATE
				SetColumnValueDirect("UserTag3UID", mResourceAssembly.Tag3UID); //NOXLATE
			}
		}

		public override ResourceAssembly ResourceAssembly
		{
			get
			{
				return mResourceAssembly;
			}
		}

		public override string Code
		{
			get
			{
				// The code always comes from the assembly and is null without one. The setter
				// still writes the stored column.
				if (mResourceAssembly != null)
				{
					return mResourceAssembly.Code;
				}
				else
				{
					return null;
				}
			}

			set
			{
				base.Code = value;
			}
		}

		public Quantity GetDefaultMemberQuantity(ResourceEmployment memberEmployment, ResourceAssemblyMember assemblyMember)
		{
			Quantity value = null;
			ResourceAssembly resourceAssembly = ResourceAssembly;
			CostItem employedCostItem = CostItem;

			// if this is an hourly assembly based employment applied to a cost item with utilization counts, we set quantity less waste to reflect the member's hour count
			// otherwise heavily utilized members of the assembly would be expected to be off the job after 8 hours
			if (!memberEmployment.CostDriver.IsDuration && memberEmployment.IsHourly && employedCostItem is UtilizationDependentCostItemBase)
			{
				value = (Quantity)memberEmployment.CreateViewDependentValue("QuantityLessWaste", memberEmployment.Quantity.Value * Quantity.Value, ViewDependentValueType.Stored); //NOXLATE
			}
			// if there's an assembly member to extract from, all good - we will be as accurate as the assembly in defining modification default member qty and qty calc
			// otherwise our math is TERRIBLE - heuristics is all we got...
			else if (assemblyMember != null)
			{
				if (assemblyMember.CostDriver.IsFixed)
				{
					if (assemblyMember.GetResource().UnitOfMeasure.IsHour)
					{
						// Dividing the quantity by its own value gives one unit of this
						// employment's quantity.
						value = GetGoodValue(Quantity / Quantity.Value);
					}
					else
					{
						value = assemblyMember.Quantity;
					}
				}
				else if (assemblyMember.CostDriver.IsQuantity)
				{
					if (assemblyMember.GetResource().UnitOfMeasure.IsHour)
					{ 
						value = GetGoodValue(Quantity / Quantity.Value);
					}
					else
					{
						// adjust for qty per assembly
						if (resourceAssembly.Quantity.Value == 0.0d)
						{
							value = assemblyMember.Quantity * employedCostItem.TakeOffQuantity.Value;
						}
						else
						{
							value = assemblyMember.Quantity * employedCostItem.TakeOffQuantity.Value / resourceAssembly.Quantity.Value;
						}
					}
				}
				else if (assemblyMember.CostDriver.IsDuration)
				{
					value = assemblyMember.Quantity;
				}
			}
			// If we can't find the assembly resource in the current job, we can make a guess using similar employment on the Cost Item.
			else if (memberEmployment.CostDriver.IsFixed)
			{
				if (memberEmployment.IsHourly)
				{
					value = GetGoodValue(Quantity / Quantity.Value);
				}
			}
			else if (memberEmployment.CostDriver.IsQuantity)
			{
				// this is a guess...
				if (memberEmployment.IsHourly)
				{
					value = GetGoodValue(Quantity / Quantity.Value);
				}
				else
				{
					// adjust for qty per assembly
					if (resourceAssembly.Quantity.Value == 0.0d)
					{
						value = memberEmployment.Quantity * employedCostItem.TakeOffQuantity.Value;
					}
					else
					{
						value = memberEmployment.Quantity * employedCostItem.TakeOffQuantity.Value / resourceAssembly.Quantity.Value;
					}
				}
			}

            // A null result becomes the member's zero quantity.
            return value == null ? memberEmployment.ZeroQuantityObject : new Quantity(memberEmployment, value);
		}

		internal IDictionary<ResourceEmployment, ResourceAssemblyMember> GetMemberEmploymentsMap()
		{
			// Matching is greedy and follows the order of MemberEmployments. Each assembly member
			// is used at most once, so duplicate resources pair off in turn. An employment with no
			// member left maps to null.
			List<ResourceAssemblyMember> assemblyMembers = ResourceAssembly.Members.OfType<ResourceAssemblyMember>().ToList();
			return MemberEmployments.OfType<ResourceEmployment>().ToDictionary(
				re => re, // key selector
				re => { // element selector
					ResourceAssemblyMember assemblyMember = null;
					int itemIndex = assemblyMembers.FindIndex(m => m.ResourceUID == re.ResourceUID);
					if (itemIndex >= 0)
					{
						assemblyMember = assemblyMembers[itemIndex];
						assemblyMembers.RemoveAt(itemIndex);
					}
					return assemblyMember;
				});
		}

		public override Quantity Quantity
		{
			get
			{
				return base.Quantity;
			}
			set
			{
				Quantity oldQuantity = Quantity;
				using (new BatchHelper(mJob, mFactory))
				{
					if (SetColumnValueDirect("Quantity", value)) //NOXLATE
					{
						double ratio = 1.0d;
						// how can one assemble an assembly if the old quantity was zero and the new one is set?  that causes everything in the assembly to go from 0 to a big number.  since we can only assume the user's intention is manhours, this is what's assumed.
						if (oldQuantity.StoredValue == 0.0d)
						{
							ratio = Quantity.Value;
							IgnoreUpdateDefaultSetup = true;
							foreach (KeyValuePair<ResourceEmployment, ResourceAssemblyMember> employmentMemberPair in GetMemberEmploymentsMap())
							{
								// conscientiously don't update work period resources.
								ResourceEmployment memberEmployment = employmentMemberPair.Key;
								if (!memberEmployment.IsUsingResourcePeriods)
								{ 
									memberEmployment.Quantity = GetDefaultMemberQuantity(memberEmployment, employmentMemberPair.Value) * ratio;
								}
							}
							IgnoreUpdateDefaultSetup = false;
							UpdateIsDelta();
						}
						else
						{
							// For example, going from 10 to 15 gives a ratio of 1.5, and every
							// member's QuantityLessWaste is multiplied by 1.5. Members that use
							// resource periods keep their values.
							ratio = Quantity / oldQuantity;
							// multi quantity - scale, no issue here, elegent design and trivial
							if (ratio != 1.0d)
							{
								IgnoreUpdateDefaultSetup = true;
								foreach (Employment member in MemberEmployments)
								{
									// conscientiously don't update work period resources.
									if (!member.IsUsingResourcePeriods)
									{
										member.QuantityLessWaste = member.QuantityLessWaste * ratio;
									}
								}
								IgnoreUpdateDefaultSetup = false;
							}
						}
						CostItem.UpdateDisplayedAssemblyQuantity();
						UpdateResourceUtilizationCount();
						if (AccountUID != Guid.Empty)
						{
							AccountFactory accountFactory = AccountFactory.GetFactory();
							Account account = accountFactory.GetAccount(mJob, AccountUID);
							account.OnUtilizationUpdated(true, false);
						}
					}
				}
			}
		}

		public override bool IsDelta
		{
			get
			{
				return base.IsDelta;
			}
			set
			{
				bool wasDelta = IsDelta;
				base.IsDelta = value;
				// dependent employments do not display warning since it is not their responsibility to explain the navigation state.  not to mention dependent employments are not visible on the grid for cost items (since CostItem.State is a leaf alias independent of child state)
				if (ShowWarningWhenDelta && !IsDependentEmployment && !IsDeleting && !wasDelta && IsDelta)
				{
					Guid guid = Guid.Empty;
					// only show when bolded (independent employment) and if it originated from principal employment then that employment's state is a leaf
					if (guid.Equals(DistributionSourceEmploymentUID))
					{
						if (UIHelper.IsUserInteractionAllowed && !JobFactory.GetFactory().IsImporting && !BusinessObjectManager.Instance.IsJobUpgrading(mJob.Code))
						{
							if (BusinessObjectFactory.CurrentBusinessRequest == null || BusinessObjectFactory.CurrentBusinessRequest.UndoOfRequestUID == Guid.Empty)
							{
								BubbleHelp.Show("CustomizeEmployedAssemblyWarning", UIContent.ResourceEmploymentUnlinkAssembly, null); //NOXLATE
							}
						}
					}
				}
			}
		}
		
		internal void RefreshUnitCost()
		{
			double totalCost = 0;
			double totalCostBilling = 0;
			foreach (Employment member in MemberEmployments)
			{
				totalCost += member.Quantity * member.UnitCost;
				totalCostBilling += member.Quantity * member.UnitCostBilling;
			}

			// For example, members of 2 × 30 and 4 × 10 total 100. Divided by a quantity of 5,
			// that gives a unit cost of 20.
			UnitCost = new UnitQuantity(this, GetGoodValue(totalCost / Quantity.Value), ViewDependentValueType.Normal);
			UnitCostBilling = new UnitQuantity(this, GetGoodValue(totalCostBilling / Quantity.Value), ViewDependentValueType.Normal);
		}

		public override void GetCostContribution(double[] costs, bool updateTotalCost, bool useBillingRates, int[] resourceTypesToExclude)
		{
			if (updateTotalCost && !BusinessObjectFactory.IsBusinessObjectThread)
			{
				throw new ApplicationException("Attempt to call GetCostContribution with updateTotalCost = true from a non-BO thread"); //NOXLATE
			}
			double totalCost = 0.0d;
			double totalActualWorkHours = 0.0d;
			double totalActualPayHours = 0.0d;
			double maintenanceLaborTotalCost = 0.0d;
			double maintenanceLaborTotalWorkHours = 0.0d;
			foreach (Employment memberEmployment in MemberEmployments)
			{
				memberEmployment.GetCostContribution(costs, updateTotalCost, useBillingRates, resourceTypesToExclude);
				if (updateTotalCost)
				{
					// Work and pay hours are copied onto this row only on the cost pass, never on
					// the billing pass.
					totalCost += useBillingRates ? memberEmployment.TotalCostBilling : memberEmployment.TotalCost;
					totalActualWorkHours += memberEmployment.ActualWorkHours;
					totalActualPayHours += memberEmployment.ActualPayHours;
					maintenanceLaborTotalCost += memberEmployment.MaintenanceLaborTotalCost;
					if (!BusinessObject.IsZero(memberEmployment.MaintenanceLaborTotalCost))
					{
						maintenanceLaborTotalWorkHours += memberEmployment.ActualWorkHours;
					}
				}
			}
			if (updateTotalCost)
			{
				if (useBillingRates)
				{
					TotalCostBilling = totalCost;
				}
				else
				{
					TotalCost = totalCost;
					ActualWorkHours = totalActualWorkHours;
					ActualPayHours = totalActualPayHours;
				}
				MaintenanceLaborTotalCost = maintenanceLaborTotalCost;
				// Only hours from members with a maintenance cost form the divisor. For example,
				// 600 over 12 hours gives 50.
				MaintenanceLaborUnitCost = new UnitQuantity(this, GetGoodValue(maintenanceLaborTotalCost / maintenanceLaborTotalWorkHours), ViewDependentValueType.Normal);
			}
		}

		public override string ToString()
		{
			return string.Format("{0} on {1}", mResourceAssembly, CostItem); //NOXLATE
		}

		protected override void UpdateIsDeltaInternal(bool updateDeltaTextOnly)
		{			
			if (updateDeltaTextOnly && !IsDelta)
			{
				// ctor determination of delta text or impending categorical change
				return;
			}

			mDeltaFields = new HashSet<string>();

			ResourceAssembly resourceAssembly = ResourceAssembly;
			AddIsDelta("UnitOfMeasureUID", !(object.Equals(UnitOfMeasureUID, resourceAssembly.UnitOfMeasureUID) && object.Equals(AlternateUnitOfMeasureUID, resourceAssembly.AlternateUnitOfMeasureUID)));
			AddIsDelta("CurrencyUID", !object.Equals(CurrencyUID, resourceAssembly.CurrencyUID)); //NOXLATE

			ArrayList memberEmployments = MemberEmployments;
			ArrayList assemblyMembers = resourceAssembly.Members;
			// Differing counts already mark the line as deviating, so the per-member comparison
			// below runs only when the counts match. Members are grouped first by ResourceUID and
			// then by quantity rounded to 10 decimals, so that tiny floating-point noise doesn't
			// count as a change.
			bool isAssemblyDelta = memberEmployments.Count != assemblyMembers.Count;
			if (!isAssemblyDelta)
			{
                Dictionary<Guid, Dictionary<double, List<ResourceAssemblyMember>>> assemblyMembersByResourceUID = new Dictionary<Guid, Dictionary<double, List<ResourceAssemblyMember>>>();
                foreach (ResourceAssemblyMember assemblyMember in assemblyMembers)
                {
                    Dictionary<double, List<ResourceAssemblyMember>> assemblyMembersByQty;
                    if (!assemblyMembersByResourceUID.TryGetValue(assemblyMember.ResourceUID, out assemblyMembersByQty) || assemblyMembersByQty == null)
                    {
                        assemblyMembersByQty = new Dictionary<double, List<ResourceAssemblyMember>>();
                        assemblyMembersByResourceUID[assemblyMember.ResourceUID] = assemblyMembersByQty;
                    }
                    double qty = Math.Round(assemblyMember.Quantity.Value, 10);
                    List<ResourceAssemblyMember> assemblyMembersMatchingQty;
                    if (!assemblyMembersByQty.TryGetValue(qty, out assemblyMembersMatchingQty) || assemblyMembersMatchingQty == null)
                    {
                        assemblyMembersMatchingQty = new List<ResourceAssemblyMember>();
                        assemblyMembersByQty[qty] = assemblyMembersMatchingQty;
                    }
                    assemblyMembersMatchingQty.Add(assemblyMember);
                }
				isAssemblyDelta = IsAssemblyDelta(memberEmployments, assemblyMembersByResourceUID);
			}
			StringBuilder sb = new StringBuilder();
			foreach (string fieldName in mDeltaFields)
			{
				sb.AppendLine(mFactory.GetColumnInfo(fieldName).CleanCaption);
			}
			if (isAssemblyDelta)
			{
				sb.Append(UIContent.HumanReadableNameResourceAssemblyMemberFactory);
			}
			mIsDeltaText = sb.ToString(); //NOXLATE
			if (!updateDeltaTextOnly)
			{
				IsDelta = mDeltaFields.Count > 0 | isAssemblyDelta;
			}
		}

		private double GetQuantityRatio(Employment resourceMember)
		{
			// no attempt made to find a convention for corrolating costitem.quantity with missing member assemblies since that is already an error condition...
			double qtyRatio = 0.0d;
			ArrayList assemblyMembers = ResourceAssembly.Members;
			if (assemblyMembers.Count > 0)
			{
				double thisQuantity = Quantity.Value;

				// Only the first member with the same ResourceUID sets the ratio, since every
				// branch breaks. The result stays 0 when the assembly has no members or none of
				// them match.
				foreach (ResourceAssemblyMember assemblyMember in assemblyMembers)
				{
					// find equal resourceUID members
					if (assemblyMember.ResourceUID == resourceMember.ResourceUID)
					{ 
						// now consider different cost drivers and compare correct qty or is delta -> init to 0.0d since we're going to normalize them into an assemblies scale

						CostDriver costDriverScaleReference = assemblyMember.CostDriver;

						if (costDriverScaleReference.IsDuration)
						{
							qtyRatio = thisQuantity;
							break;
						}
						else if (assemblyMember.GetResource().UnitOfMeasure.IsHour)
						{
							if (costDriverScaleReference.IsQuantity)
							{ 
								// account for limited data discussion - effectively 1 full time person for 40 hours is being defined like a per qty assembly with qty = 40
								qtyRatio = GetGoodValue(thisQuantity / assemblyMember.Quantity.Value);
								break;
							}
							else
							{
								// we consider this member to have a convention just like a fixed QTY = 1
								qtyRatio = GetGoodValue(thisQuantity / ResourceAssembly.Quantity.Value);
								break;
							}
						}
						else
						{
							if (costDriverScaleReference.IsQuantity)
							{
								// normalize based on assembly to a natural tendency to qty
								qtyRatio = thisQuantity * CostItem.Quantity.Value * GetGoodValue(1.0d / ResourceAssembly.Quantity.Value);
								break;
							}
							else
							{
								// is not days assume so and fix
								qtyRatio = thisQuantity;
								break;
							}
						}
					}
				}
			}
			return qtyRatio;
		}
        
        private bool IsAssemblyDelta(ArrayList memberEmployments, Dictionary<Guid, Dictionary<double, List<ResourceAssemblyMember>>> assemblyMembersByResourceUID)
        {
            bool isDifferent = false;
            for (int i = 0; !isDifferent && i < memberEmployments.Count; i++)
            {
                Employment memberEmployment = (Employment)memberEmployments[i];
                Dictionary<double, List<ResourceAssemblyMember>> assemblyMembersByQty;
                if (assemblyMembersByResourceUID.TryGetValue(memberEmployment.ResourceUID, out assemblyMembersByQty) && assemblyMembersByQty != null)
                {
                    // Brings the employment's QuantityLessWaste back to the assembly's per-member
                    // scale before looking it up. For example, a quantity-driven member with
                    // quantity 2, a cost item quantity of 100 and an assembly quantity of 4 gives
                    // a ratio of 50, so a QuantityLessWaste of 150 maps to 3. That 3 must match a
                    // member quantity of 3. A ratio of 0 maps to 0.
                    double qtyRatio = GetQuantityRatio(memberEmployment);
                    double qty = (qtyRatio == 0.0d) ? 0.0d : memberEmployment.QuantityLessWaste.Value / qtyRatio;
                    qty = Math.Round(qty, 10);
                    List<ResourceAssemblyMember> assemblyMembers;
                    if (assemblyMembersByQty.TryGetValue(qty, out assemblyMembers) && assemblyMembers != null && assemblyMembers.Count > 0)
                    {
                        isDifferent = true;
                        for (int index = 0; isDifferent && index < assemblyMembers.Count; index++)
                        {
                            ResourceAssemblyMember assemblyMember = assemblyMembers[index];
                            if (!IsMemberUnique(memberEmployment, assemblyMember))
                            {
                                isDifferent = false;
                                // A matched member leaves its bucket so it can't match a second
                                // employment of the same resource. The decrement makes up for the
                                // removal, and the loop then ends because isDifferent is false.
                                assemblyMembers.RemoveAt(index--);
                            }
                        }
                    }
                    else
                    {
                        isDifferent = true;
                    }
                }
                else
                {
                    isDifferent = true;
                }
            }
            return isDifferent;
        }

        private bool IsMemberUnique(Employment memberEmployment, ResourceAssemblyMember assemblyMember)
        {
            bool isUnique = true;
            // A member matches when the cost driver and all units and currency are the same. An
            // hourly employment also matches an hour-based resource even when the unit IDs differ.
            if (memberEmployment.CostDriverUID == assemblyMember.CostDriverUID)
            {
                if (memberEmployment.UnitOfMeasureUID == assemblyMember.UnitOfMeasureUID && memberEmployment.AlternateUnitOfMeasureUID == assemblyMember.AlternateUnitOfMeasureUID && memberEmployment.CurrencyUID == assemblyMember.CurrencyUID)
                {
                    isUnique = false;
                }
                else if (memberEmployment.IsHourly)
                {
                    Resource resource = assemblyMember.GetResource();
                    if (resource != null && resource.UnitOfMeasure.IsHour)
                    {
                        isUnique = false;
                    }
                }
            }
            return isUnique;
        }

		public override Employment.EmploymentTypes GetEmploymentType()
		{
			return Employment.EmploymentTypes.AssemblyEmployment;
		}

        protected virtual bool IsEmployable(ResourceAssemblyMember assemblyMember)
        {
            return CostItem.VerifyEmployability(assemblyMember.GetResource());
        }

		public override void OnSubjectUtilizationChanged(bool force)
		{
			// Apply to Utilization Dependent cost item only (like elevators). We don't want other employments to be able to control the assembly. 
            if (CostItem is UtilizationDependentCostItemBase)
			{
				// For example, a utilization of 3, an add-on of 2 and a member default of 4 give
				// 24 for that member.
				double subjectUtilization = SubjectUtilization.Value * AddOnQuantity;

				bool bOldIgnoreUpdateDefaultSetup = IgnoreUpdateDefaultSetup;
				try
				{
					IgnoreUpdateDefaultSetup = true;
					foreach (KeyValuePair<ResourceEmployment, ResourceAssemblyMember> employmentMemberPair in GetMemberEmploymentsMap())
					{
						ResourceEmployment memberEmployment = employmentMemberPair.Key;
						ResourceAssemblyMember assemblyMember = employmentMemberPair.Value;
						Quantity defaultMemberEmploymentQuantity = GetDefaultMemberQuantity(memberEmployment, assemblyMember);
						memberEmployment.OnSubjectUtilizationChanged(subjectUtilization * defaultMemberEmploymentQuantity.Value, force);
					}
				}
				finally
				{
					// The caller's flag is restored instead of forced to false, since
					// ResetQuantity and CreateChildren call this while already suppressing setup.
					IgnoreUpdateDefaultSetup = bOldIgnoreUpdateDefaultSetup;
				}
			}
		}

        private void ResetQuantity()
        {
            ResetQuantity(CostItem, false);
        }

        private void ResetQuantity(CostItem costItem, bool setQtyDirect)
        {
            bool oldIgnoreUpdateDefaultSetup = IgnoreUpdateDefaultSetup;
            IgnoreUpdateDefaultSetup = true;
            try
            {
                if (setQtyDirect)
                {
                    // Setting the column directly bypasses the Quantity setter, so members aren't
                    // rescaled from the old value.
                    SetColumnValueDirect("Quantity", (Quantity)CreateViewDependentValue("Quantity", 1d, ViewDependentValueType.Stored)); //NOXLATE
                }
                else
                {
                    // This goes through the Quantity setter, so the existing members are rescaled
                    // or rebuilt against the reset value of 1.
                    Quantity = (Quantity)CreateViewDependentValue("Quantity", 1d, ViewDependentValueType.Stored); //NOXLATE
                }
                
                // after quantity is set, adjust subject utilization
                if (costItem is UtilizationDependentCostItemBase)
                {
                    // initialize displayed add on quantity and take off quantity and subject utilization
                    ((UtilizationDependentCostItemBase)costItem).UpdateEmploymentSubjectUtilization(this);                
                    OnSubjectUtilizationChanged(true);
                }
            }
            finally
            {
                IgnoreUpdateDefaultSetup = oldIgnoreUpdateDefaultSetup;
            }
        }

        protected virtual bool ShowWarningWhenDelta
        {
            get { return true; }
        }
	}
}
