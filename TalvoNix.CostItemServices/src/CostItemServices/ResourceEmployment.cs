using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.CostItemServices.GUI;

namespace TalvoNix.CostItemServices
{
	public class ResourceEmployment : Employment, IBillingRateItem
	{
		#region Private Data Members

		public const string KeepSetupWhenReplacingResourceCode =
			"KeepSetupWhenReplacingResource";
		private Resource mResource;
		private HaulCalculator mHaulCalculator;
		private double[] mScaleWeights;
		protected internal ArrayList mEmploymentCosts;
		private EventHandler<ViewColumnUpdatedEventArgs> mUnitOfMeasureColumnUpdatedHandler;
		private EventHandler<ViewColumnUpdatedEventArgs> mCurrencyColumnUpdatedHandler;
		private bool mIsHourly;
		private static double[] mImmediateCosts = null;
		private static double[] mSummarizedCosts = null;
		private bool mOverridesResourceCost;
		private Employment mParent;
		private int[] mFuelCategories;
		private static int mLaborBaseCategoryIndex = -1;
		private static int mWorkerCompensationCategoryIndex = -1;
		private static int[] mWorkerCompensationDependentCategoryIndices = null;
		#endregion

		#region Constructors

		protected internal ResourceEmployment()
		{
		}

		//------------------------------------------------------------------
		protected internal ResourceEmployment(Job job, object[] columnValues, EmploymentFactory factory)
			: base(job, columnValues, factory)
		{
			// A row that names a resource must find it; the base constructor loads it through
			// Init.
			if (ResourceUID != Guid.Empty)
			{
				if (mResource == null)
				{
					throw(new ApplicationException("Unable to find specified Resource"));
				}

				// add event handlers to stay current with changes to UM and currency
				AddResourceUpdatedHandlers();
			}
		}

		//------------------------------------------------------------------
		protected internal ResourceEmployment(Job job, Resource resource, CostItem costItem, Employment parent, EmploymentFactory factory)
			: base(job, costItem, factory)
		{
			if (resource != null)
			{
				SetColumnValueDirect("ResourceUID", resource.UID);
				mResource = resource;
			}
			if (parent != null)
			{
				SetColumnValueDirect("ParentUID", parent.UID);
				mParent = parent;
			}

			// can't let BO support handle this (CostItem may already be added to Job)
			mIsInitialized = false;				// don't want Init called off the Job JobReady event !!

			// have to pass in costItem because it won't be known to us yet
			Init(costItem, false);

			UpdateFuelAccountFields();

			// update the utilization indicators in the spreadsheet
			UpdateResourceUtilizationCount();

		}
		#endregion
		#region Disposal

		//-------------------------------------------------------------------
		protected override void Dispose()
		{
			// don't call RemoveResourceUpdatedHandlers() here - must be explicitly
			// called when we really mean it
			mResource = null;
			mHaulCalculator = null;
			mScaleWeights = null;
			mEmploymentCosts = null;
			mImmediateCosts = null;
			mSummarizedCosts = null;
			mUnitOfMeasureColumnUpdatedHandler = null;
			mParent = null;
			base.Dispose();
		}
		#endregion
		#region BusinessObject Overrides

		//---------------------------------------------------------------------------------
		public override UndeleteInfo GetUndeleteInfo()
		{
			BusinessObject[] deletedObjects = null;

			if (mEmploymentCosts == null)
			{
				deletedObjects = new BusinessObject[0];
			}
			else
			{
				deletedObjects = new BusinessObject[mEmploymentCosts.Count];
				for (int i = 0; i < mEmploymentCosts.Count; i++)
				{
					deletedObjects[i] = (BusinessObject)mEmploymentCosts[i];
				}
			}

			// The Tag object is used for employment hours.
			return new UndeleteInfo(this, deletedObjects) { Tag = CostItem.Hours };
		}

		internal void SetUnitOfMeasure(Resource resource)
		{
			if (resource != null)
			{
				using (new BatchHelper(mJob, mFactory))
				{
					// have to disable auto setting of assembly defaults if this resource is an assembly
					bool oldIgnore = false;
					AssemblyEmployment assemblyEmployment = Parent as AssemblyEmployment;
					if (assemblyEmployment != null)
					{
						oldIgnore = assemblyEmployment.IgnoreUpdateDefaultSetup;
						assemblyEmployment.IgnoreUpdateDefaultSetup = true;
					}

					// An hour-based resource is measured in 'each' on the employment; hours go
					// into the hour columns.
					if (resource.UnitOfMeasure == UnitOfMeasureFactory.GetFactory().GetHourUM(mJob))
					{
						UnitOfMeasureUID = UnitOfMeasureFactory.GetFactory().GetEachUM(mJob).UID;
						AlternateUnitOfMeasureUID = UnitOfMeasureUID;
					}
					else
					{
						UnitOfMeasureUID = resource.UnitOfMeasureUID;
						AlternateUnitOfMeasureUID = resource.AlternateUnitOfMeasureUID;
					}

					// The assembly's flag is restored to its saved value, then its delta state is
					// rechecked after the change.
					if (assemblyEmployment != null)
					{
						assemblyEmployment.IgnoreUpdateDefaultSetup = oldIgnore;
						assemblyEmployment.UpdateIsDelta();
					}
				}
			}
		}

		//---------------------------------------------------------------------------------
		protected internal override void Init(CostItem costItem, bool afterClone)
		{
			using (new BatchHelper(mJob, mFactory))
			{
				// Set first: the defaulting below reads the cost item's hours, scales and
				// currency.
				SetCostItem(costItem, false);
				mScaleWeights = null;

				// Stops the parent assembly from reapplying its default setup while units are set.
				IgnoreUpdateDefaultSetup = true;	// need to do this to ensure that unit of measure is set correctlly below

				if (mResource == null)
				{
					SetColumnValueDirect("ResourceTypeUID", 0);
					if (!afterClone)
					{
						SetColumnValueDirect("ProductivityFactor", 1f);
						UnitOfMeasure = UnitOfMeasureFactory.GetFactory().GetEachUM(mJob);
						CostDriver = GetDefaultCostDriver();
					}
				}
				else
				{
					SetColumnValueDirect("Code", mResource.Code);
					SetColumnValueDirect("Description", mResource.Description);

					if (mUnitOfMeasureColumnUpdatedHandler == null)
						AddResourceUpdatedHandlers();

					SetUnitOfMeasure(mResource);

					ResourceTypeUID = mResource.ResourceType;
					SetColumnValueDirect("ResourceType", mResource.ReadableName);

					if (!afterClone)
					{
						SetColumnValueDirect("ProductivityFactor", mResource.ProductivityFactor);
						CostDriver = GetDefaultCostDriver();
						SetColumnValueDirect("UserTag1UID", mResource.UserTag1UID);
						SetColumnValueDirect("UserTag2UID", mResource.UserTag2UID);
						SetColumnValueDirect("UserTag3UID", mResource.UserTag3UID);
					}
				}

				// this next bit is odd, but we do this because mIsHourly is not correct during init
				if (afterClone)
				{
					CalcIsHourly();
				}
				else
				{
					ResetQuantity(costItem);
				}

				// A clone that differs from defaults keeps its hours; others get the cost item
				// defaults.
				if (!afterClone || !IsDelta)
				{
					SetColumnValueDirect("WorkHours", GetDefaultWorkHours(costItem));
					if (IsManCountContributor)
					{
						SetColumnValueDirect("PayHours", GetDefaultPayHours(costItem));
					}
					else
					{
						SetColumnValueDirect("PayHours", GetDefaultWorkHours(costItem));
					}
				}

				// we don't calculate the AWH for assembly employments because they always have
				// a costitem-driving child, so we call OnSubjectUtilizationChanged instead to do this.
				// if we're driving from a subject utilization, we also won't calculate it.
				if (!(costItem is UtilizationDependentCostItemBase))
				{
					// Clones recompute actual hours only for duration drivers; quantity-driven
					// clones keep the copied hours.
					if (!afterClone || (CostDriver != null && CostDriver.IsDuration))
					{
						// Actual work hours = cost item hours * man-hour factor * quantity *
						// productivity, e.g. 8 * 1 * 2 * 1 = 16.
						SetColumnValueDirect("ActualWorkHours", costItem.Hours * costItem.ManHourFactorComposite * Quantity.Value * ProductivityFactor);
					}
				}
				SetColumnValueDirect("ActualPayHours", ActualWorkHours * PayHoursRatio);

				if (!afterClone || !IsDelta)
				{
					SetScalesFromCostItem(costItem);
					CurrencyUID = (mResource == null) ? costItem.CurrencyUID : mResource.CurrencyUID;
					AccountUID = (mResource == null || mResource.AccountUID == Guid.Empty) ? costItem.DefaultAccountUID : mResource.AccountUID;
					CostCurveUID = (mResource == null) ? costItem.DefaultCostCurveUID : mResource.CostCurveUID;
					SetColumnValueDirect("DaysPerWeek", costItem.DaysPerPeriod);
					SetColumnValueDirect("ShiftsPerDay", costItem.ShiftsPerDay);
					if (mResource != null)
					{
						SetColumnValueDirect("QuantityRollUpUID", mResource.QuantityRollUpUID);
					}
					IsDelta = false;
				}

				// Cloned rows carry -1, so a real row number is assigned here.
				if (IsNullColumn("RowNumber") || RowNumber < 0)
				{
					// RowNumber will be -1 if this a clone object from a clone job with overwrite
					RowNumber = ((EmploymentFactory)mFactory).GetNextAvailableRowNumber(mJob, costItem, (Employment)Parent);
				}

				IgnoreUpdateDefaultSetup = false;

				UpdateIsDelta();
				// Set last, so UpdateIsDelta above still runs.
				mIsInitialized = true;
			}
		}
		#endregion

		#region Work Methods
		//-------------------------------------------------------------------
		protected override void Init()
		{
			mResource = ResourceFactory.GetFactory().GetResource(mJob, ResourceUID);
			CalcIsHourly();

			// only set initialized if resource is not null, so that we can know whether it's time to go on Init OnResourceUpdated
			mIsInitialized = !IsNew;
		}
		//-------------------------------------------------------------------
		protected override void SetDefaultValues()
		{
			EmploymentType = (int)GetEmploymentType();
			UpdateResourceUtilizationCount();
			base.SetDefaultValues();
			if (mFactory.DefaultParentBusinessObjects != null)
			{
				Init((CostItem)mFactory.DefaultParentBusinessObjects[0], false);
			}

			// support the (very) old method of entering quantity in spreadsheet

			if ((ResourceTypeUID == 0) && (Math.Abs(WastePercent) < 1e-8))
			{
				if (Math.Abs(QuantityLessWaste.Value) < 1e-8)
				{
					// quantity not set
					SetColumnValueDirect("QuantityLessWaste", Quantity);
				}
				else if (Math.Abs(Quantity.Value) < 1e-8)
				{
					// quantity not set
					SetColumnValueDirect("Quantity", QuantityLessWaste);
				}
				// else leave quantity set (who knows which one is right)
			}
		}
		//---------------------------------------------------------------------
		public override BusinessObject Parent
		{
			get
			{
				// The cached parent is reloaded when ParentUID changes, but not once deleted, so
				// deletes still see the old parent.
				if (mParent == null || (!IsDeleted && (mParent.UID != ParentUID)))
				{
					mParent = EmploymentFactory.GetFactory().GetEmployment(JobAttachedTo, ParentUID);
				}

				return mParent;
			}
			set
			{
				// Any different value clears the cache; the getter reloads it from ParentUID.
				if (value != mParent)
				{
					mParent = null;
				}

				if (value == null)
				{
					ParentUID = Guid.Empty;
				}
				else
				{
					ParentUID = value.UID;
				}
			}
		}

		//---------------------------------------------------------------------
		protected void SetScalesFromCostItem(CostItem costItem)
		{
			// don't check for IsDelta here because CostItem is no longer set during Init()
			mScaleWeights = null;

			// Only three-scale resources take the cost item's wage split; others get 100/0/0.
			if (NumberOfScales == 3)
			{
				SetColumnValueDirect("Scale1Composite", GetDefaultScale1Composite(costItem));
				SetColumnValueDirect("Scale2Composite", GetDefaultScale2Composite(costItem));
				SetColumnValueDirect("Scale3Composite", GetDefaultScale3Composite(costItem));
			}
			else
			{
				SetColumnValueDirect("Scale1Composite", 100);
				SetColumnValueDirect("Scale2Composite", 0);
				SetColumnValueDirect("Scale3Composite", 0);
			}
		}

		//-------------------------------------------------------------------
		private void AddResourceUpdatedHandlers()
		{
			if (mUnitOfMeasureColumnUpdatedHandler == null)
			{
				mUnitOfMeasureColumnUpdatedHandler = new EventHandler<ViewColumnUpdatedEventArgs>(HandleUnitOfMeasureColumnUpdated);
			}

			if (mCurrencyColumnUpdatedHandler == null)
			{
				mCurrencyColumnUpdatedHandler = new EventHandler<ViewColumnUpdatedEventArgs>(HandleCurrencyColumnUpdated);
			}

			if (mResource != null)
			{
				mResource.UnitOfMeasureColumnUpdated += mUnitOfMeasureColumnUpdatedHandler;
				mResource.CurrencyColumnUpdated += mCurrencyColumnUpdatedHandler;
			}
		}
		//-------------------------------------------------------------------
		private void RemoveResourceUpdatedHandlers(Resource resource)
		{
			// JIC -- sometimes we are removing the handlers in the middle of a delete
			if (resource != null)
			{
				if (mUnitOfMeasureColumnUpdatedHandler != null)
				{
					resource.UnitOfMeasureColumnUpdated -= mUnitOfMeasureColumnUpdatedHandler;
				}
				if (mCurrencyColumnUpdatedHandler != null)
				{
					resource.CurrencyColumnUpdated -= mCurrencyColumnUpdatedHandler;
				}
			}
			mUnitOfMeasureColumnUpdatedHandler = null;
			mCurrencyColumnUpdatedHandler = null;
		}

		//-----------------------------------------------------
		// Clone this object to the specified job
		public override BusinessObject CloneTo(Job job, bool isMove)
		{
			// need to make sure the resource is cloned first
			if (mResource != null && mResource.GetLikeInstance(job, null) == null)
			{
				mResource.CloneTo(job, false);
			}

			BusinessObject clone = base.CloneTo(job, isMove);

			// Temporary because the row number should be set during the initial population of the spreadsheet
			((ResourceEmployment)clone).RowNumber = ((EmploymentFactory)mFactory).GetNextAvailableRowNumber(job, CostItem);

			return clone;
		}

		//-----------------------------------------------------
		// Clone this object to the specified job
		public override Employment CloneTo(Job job, bool isMove, out bool cloned, CostItem costItem, bool keepTakeOffQuantity, bool adjustAssemblyQuantities)
		{
			Employment newEmployment = (Employment)CloneTo(job, isMove, out cloned, "CostItemUID", costItem);

			if (newEmployment != null)
			{
				// need to update adjusted assembly quantities and take off quantities for
				// the employment based on possibly new costitem take off quantity
				costItem.UpdateEmploymentQuantity(this, newEmployment, keepTakeOffQuantity, adjustAssemblyQuantities);
			}

			return newEmployment;
		}

		//---------------------------------------------------------------------------------
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			using (new BatchHelper(job, mFactory))
			{
				// need to make sure the resource is cloned first and find the clone's UID
				if (mResource != null && mResource.GetLikeInstance(job, newParent) == null)
				{
					mResource.CloneTo(job, isMove);
				}

				ResourceEmployment newEmployment = (ResourceEmployment)
					  base.CloneTo(job, false, out cloned, parentColumnName, newParent);

				// When we clone an assembly, it will generate CostItemUIDs for the items within it, 
				// because we never lose track of who owns employments. 
				// After cloning, these CostItemUIDs will be garbage.
				// Therefore we need to update these child employments to 
				// reflect the proper CostItemUID, of their bigger owning AssemblyEmployment.
				if (newParent is AssemblyEmployment)
				{
					newEmployment.CostItemUID = ((AssemblyEmployment)newParent).CostItemUID;
				}

				newEmployment.mResource = ResourceFactory.GetFactory().GetResource(job, newEmployment.ResourceUID);
				newEmployment.CalcIsHourly();
				newEmployment.mHaulCalculator = null;

				using (BatchHelper helper = new BatchHelper(job, EmploymentCostFactory.GetFactory()))
				{
					ArrayList list = EmploymentCostFactory.GetFactory().GetEmploymentCosts(job, newEmployment);

					// if the job is a clone with overwrite and the clone's employment costs
					// does not align perfectly with this employment's employment costs, or
					// if this employment costs do not override the resource  costs (employment cost?)
					// then delete all the employment costs for clone
					if (!AllowCloneOverwrite || (mEmploymentCosts == null) || (list.Count != mEmploymentCosts.Count))
					{
						newEmployment.mEmploymentCosts = null;
						// Delete removes each row from the list, so the loop ends.
						while (list.Count > 0)
						{
							((BusinessObject)list[0]).Delete();
						}
					}

					if (OverridesResourceCost)
					{
						if (mEmploymentCosts != null)
						{
							bool cloned_;
							foreach (EmploymentCost employmentCost in mEmploymentCosts)
							{
								employmentCost.CloneTo(job, isMove, out cloned_, "ResourceEmploymentUID", newEmployment);
							}
						}

						newEmployment.OverridesResourceCost = true;
					}
				}

				// A clone equal to its resource defaults drops the override flag.
				if (!newEmployment.IsDelta && mResource != null)
				{
					newEmployment.OverridesResourceCost = false;
				}

				// Temporary because the row number should be set during the initial population of the spreadsheet
				newEmployment.SetColumnValueDirect("RowNumber", -1);

				// by resetting the WorkHours for a quantity costdriver, the PayHours & ActualPayHours are set accordingly.
				if (!newEmployment.CostDriver.IsDuration)
				{	
					newEmployment.SetColumnValueDirect("ActualWorkHours", ActualWorkHours);
				}

				// afterClone = true keeps the copied values and only fills gaps.
				newEmployment.Init(newEmployment.CostItem, true);
				newEmployment.UpdateIsDelta();
				newEmployment.UpdateFuelAccountFields();

				// update the utilization indicators in the spreadsheet
				newEmployment.UpdateResourceUtilizationCount();

				// watch out for uber-generic clone situation!!!
				if ((newEmployment.CostItem is UtilizationDependentCostItemBase) && Guid.Empty.Equals(newEmployment.ResourceAssemblyUID))
				{
					newEmployment.ResetQuantity();
				}
				else
				{
					// need to set in place (using CreateViewDependentValue) so that live periods update correctly
					newEmployment.Quantity = (Quantity)newEmployment.CreateViewDependentValue("Quantity", this.Quantity.StoredValue, ViewDependentValueType.Stored);
				}

				// NOTE:  this must be called after the quantity, actual work hours and
				// pay hours are set.  This will ensure that the actual
				// (stored) work hours, pay hours and quantities are not actually set
				// on the fixed or percent complete cost item periods but are stored 
				// as ratios
				newEmployment.UpdateQuantitiesFromPeriods();

				// Dependents, hauling and the move delete run only when a new object was cloned.
				if (cloned)
				{
					// must do maintenance labor stuff before hauling because a hauler can cost man hours or LaborByMileageFactor
					if (job.AutoCalcMaintenanceLaborManHours)
					{
						if (job != mJob)
						{
							// need this in case we decide to create a labor resource when maintenance labor man hours are calculated
							((EmploymentFactory)mFactory).CreateMaintenanceLaborAssemblyEmployment(job, newEmployment);
						}
						else
						{
							// clone the dependent employments within this job
							// we want to do Haulers first because maintenance labor costs may depend upon haulers (LBMF)
							List<Employment> dependents = DependentEmployments.ToList();

							// Sorted by CompareTo so haulers come before maintenance labour.
							dependents.Sort((Employment e1, Employment e2) => {
									return e1.CompareTo(e2);
							});

							bool dependentCloned;
							foreach (Employment employment in dependents)
							{
								MaintenanceLaborAssemblyEmployment mle = (MaintenanceLaborAssemblyEmployment)employment.CloneTo(job, isMove, out dependentCloned, "OwnerEmploymentUID", newEmployment);
								mle.OnOwnerEmploymentActualHoursChanged();
							}
						}
					}

					HaulCalculator haulCalculator = HaulCalculator;
					if (haulCalculator != null)
					{
						bool cloned_;
						using (BatchHelper helper = new BatchHelper(job, HaulCalculatorFactory.GetFactory()))
						{
							haulCalculator.CloneTo(job, isMove, out cloned_, "ResourceEmploymentUID", newEmployment);
						}
					}

					// A move deletes the source after its dependents are cloned.
					if (isMove)
					{
						try
						{
							Delete();
						}
						catch (BusinessObjectDeleteException /*bode*/)
						{
							// we must ignore this condition, because we may be renaming
							// one directly on the db or indirectly such as with a user
							// defined table.  This will move the old one to a 'deleted
							// status', but it really still exists from a script point
							// of view
						}
					}
				}

				newEmployment.HandleManEquipmentCounts(false, true);
	
				newEmployment.SetCostsDirty();

				return newEmployment;
			}

		}
		//---------------------------------------------------------------------------------
		protected override void OnCloneOverwrite()
		{
			if (mResource != null)
			{
				RemoveResourceUpdatedHandlers(mResource);
			}
			base.OnCloneOverwrite();
		}

		//------------------------------------------------------
		public override object GetExcelValue(ExcelLink excelLink, string rawValue, ColumnInfo info)
		{
			object excelValue = base.GetExcelValue(excelLink, rawValue, info);

			// Prorated values are multiplied by the cost item's takeoff: 2 * 50 = 100.
			if (excelLink.Prorate && IsExcelProrateAllowed(excelLink.FieldName) && (excelValue is double) && (CostItem != null))
			{
				excelValue = ((double)excelValue) * CostItem.TakeOffQuantity.DisplayValue;
			}

			return excelValue;
		}

		//------------------------------------------------------
		public override bool IsExcelProrateAllowed(string fieldName)
		{
			return (fieldName == "Quantity") ||
			(fieldName == "QuantityLessWaste") ||
			(fieldName == "ActualWorkHours");
		}

		//------------------------------------------------------
		public override Type GetRecordDialogType()
		{
			return typeof(ResourceEmploymentRecordDialog);
		}

		//------------------------------------------------
		public override BusinessObject GetRecordDialogBusinessObject()
		{
			return this;
		}

		//---------------------------------------------------------------
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// these special-cases are for the PlainSpreadsheetBuilder

			// make sure content is cleared when not active 
			if ((columnName == "ActualWorkHours") || (columnName == "ActualPayHours"))
			{
				// Actual hours are blank for an empty unit or a non-hourly quantity-driven
				// resource.
				if (UnitOfMeasureUID == Guid.Empty || (!IsHourly && (CostDriver != null) && !CostDriver.IsDuration))
				{
					return null;
				}
			}
			else if (columnName == "WorkersCompRate")
			{
				if (WorkersCompOverrideUID == Guid.Empty || GeographicAreaUID == Guid.Empty)
				{
					return null;
				}
			}
			else if (columnName == "CostCurveUID")
			{
				if (CostItem != null && CostItem.IsUsingCostItemPeriods)
				{
					return CostCurveFactory.GetFactory().GetCostItemPeriodsCostCurve(mJob).UID;
				}
				else if (IsUsingResourcePeriods)
				{
					return CostCurveFactory.GetFactory().GetResourcePeriodsCostCurve(mJob).UID;
				}
			}
			else if (columnName == "SubjectUtilization" || columnName == "AddOnQuantity")
			{
				if (!ResourceAssemblyUID.Equals(Guid.Empty) || (!(CostItem is UtilizationDependentCostItemBase)))
				{
					return null;
				}
			}
			else if (columnName == "MaintenanceLaborUnitCost" || columnName == "MaintenanceLaborTotalCost")
			{
				// we only want these two columns to not be null if an equipment resource is employed
				if (!(Resource is IEquipmentResource))
				{
					return null;
				}
			}
			else if (columnName == "CostDriverUID" ||
				columnName == "WorkHours" ||
				columnName == "PayHours" ||
				columnName == "Scale1Composite" ||
				columnName == "Scale2Composite" ||
				columnName == "Scale3Composite" ||
				columnName == "WorkersCompOverrideUID" ||
				columnName == "WorkersCompRate")
			{
				// these columns are not displayable (ie N/A content) for employments owned by utilization dependent costitems
				if (CostItem is UtilizationDependentCostItemBase)
				{
					return null;
				}
			}
			else if (columnName == "WastePercent" ||
				columnName == "QuantityLessWaste")
			{
				// when employed resource's can have waste is false, dim out the Waste columns
				// when a resource is not employed, leave waste as n/a (dimmed)
				// since QuantityLessWaste depends on waste, dim it out likewise
				if ((Resource != null) && !IsWasteEnabled)
				{
					return null;
				}
			}
			else if (columnName == "ProductivityFactor")
			{
				if (!IsProductivityFactorEnabled)
				{
					return null;
				}
			}
			else if (columnName == "ResourceAssemblyRow")
			{
				// only show the ResourceAssemblyRow if ResourceAssemblyUID is a non-empty Guid
				if (ResourceAssemblyUID.Equals(Guid.Empty))
				{
					return null;
				}
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}

		//---------------------------------------------------------------
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			if (columnName == "UnitOfMeasureUID")
			{
				if (mResource != null)
				{
					return true;
				}
			}
			else if (columnName == "ActualWorkHours")
			{
				// Actual hours are only editable for an hourly quantity-driven employment outside
				// utilization cost items.
				if (CostDriver == null || CostDriver.IsDuration || !IsHourly || (CostItem is UtilizationDependentCostItemBase))
				{
					return true;
				}
			}
			else if (columnName == "ResourceAssemblyUID")
			{
				//Work Platform Managed spreadsheet doesn't respect required columns
				//so make this readonly all the time, because we shouldn't be able to change it
				return true;
			}
			else if (columnName == "CostCurveUID")
			{
				if (CostItem.UsePeriodQuantities || CostItem.GetIsUsingRolledUpPeriodQuantities())
				{
					return true;
				}
			}
			else if (columnName == "Description" ||
				columnName == "CostDriverUID" ||
				columnName == "Quantity" ||
				columnName == "WorkHours" ||
				columnName == "PayHours" ||
				columnName == "Scale1Composite" ||
				columnName == "Scale2Composite" ||
				columnName == "Scale3Composite" ||
				columnName == "WorkersCompOverrideUID" ||
				columnName == "WorkersCompRate")
			{
				if (CostItem is UtilizationDependentCostItemBase)
				{
					// in the case that the employment is owned by a utilization
					// dependent costitem (e.g. Rental Rate)
					return true;
				}
			}
			else if (columnName == "AddOnQuantity")
			{
				// in the case that this is an employment of a utilization dependent
				// cost item (e.g. Rental Rate), AND this employment is not an
				// assembly resource, then add-on quantity should be read only.
				if (!ResourceAssemblyUID.Equals(Guid.Empty) || (!(CostItem is UtilizationDependentCostItemBase)))
				{
					return true;
				}
			}

			// Resource-period employments take their quantity or hours from periods, so those
			// columns are locked.
			if (IsUsingResourcePeriods)
			{
				// master resources don't allow period quantites -> cost curves
				if (columnName == "CostCurveUID")
				{
					return true;
				}
				else if (!IsHourly)
				{
					if (columnName == "Quantity" || columnName == "QuantityLessWaste")
					{
						return true;
					}
				}
				else if (IsHourly && (columnName == "ActualWorkHours"))
				{
					return true;
				}
			}

			return base.IsColumnReadOnly(columnName, inputSource);
		}

		//-------------------------------------------------------------------
		private void HandleUnitOfMeasureColumnUpdated(object sender, ViewColumnUpdatedEventArgs e)
		{
			// Only events from the current resource are converted, since handlers may outlive a
			// change.
			if (((Resource)sender) == mResource)
			{
				// must not be a refresh-only call (which can occur in Job Quickview on a clone)
				if (!e.RefreshOnly)
				{
					ConvertUnitOfMeasureDependentColumnValues(this, e.Factor);
				}
			}
		}

		//---------------------------------------------------------------------
		protected override ArrayList GetUnitOfMeasureLinkedObjects()
		{
			return mEmploymentCosts;
		}

		//-------------------------------------------------------------------
		private void HandleCurrencyColumnUpdated(object sender, ViewColumnUpdatedEventArgs e)
		{
			if (((Resource)sender) == mResource)
			{
				// must not be a refresh-only call (which can occur in Job Quickview on a clone)
				if (!e.RefreshOnly)
				{
					ConvertCurrencyDependentColumnValues(this, e.Factor);
				}
			}
		}

		//---------------------------------------------------------------------
		protected override ArrayList GetCurrencyLinkedObjects()
		{
			return mEmploymentCosts;
		}

		//---------------------------------------------------------------------
		public bool OverridesResourceCost
		{
			get { return mOverridesResourceCost; }
			set
			{
				// The field is set before loading or removing cost rows, because
				// RefreshWorkersCompValues and the cost lookups read mOverridesResourceCost.
				mOverridesResourceCost = value;
				if (mOverridesResourceCost)
				{
					LoadEmploymentCosts();
					// Existing rows are reused when present; new default rows are created only
					// when none exist.
					if (mEmploymentCosts == null || mEmploymentCosts.Count == 0)
					{
						CreateEmploymentCosts();
					}
				}
				else
				{
					// Turning the override off deletes the EmploymentCost rows and drops the list.
					RemoveEmploymentCosts();
				}

				// since employment cost (either the default or the custom override) can affect the
				// workers compensation, we'd better refresh this value
				RefreshWorkersCompValues();
			}
		}

		//---------------------------------------------------------------------
		// Sorts the list into ascending scale order
		//
		private void LoadEmploymentCosts()
		{
			// Reloads from the factory each time, replacing any list held before.
			mEmploymentCosts = new ArrayList(EmploymentCostFactory.GetFactory().GetEmploymentCosts(mJob, this));
			if (mEmploymentCosts != null && mEmploymentCosts.Count > 0)
			{
				// use a brute force method because we're only dealing with at most three items
				bool notSorted = true;
                // Bubble sort by Scale; the list holds at most one row per scale, so it stays
                // tiny.
                while (notSorted)
				{
					notSorted = false;
					for (int i = 0; i < mEmploymentCosts.Count - 1; i++)
					{
						if (((EmploymentCost)mEmploymentCosts[i+1]).Scale < ((EmploymentCost)mEmploymentCosts[i]).Scale)
						{
							EmploymentCost ec = (EmploymentCost)mEmploymentCosts[i];
							mEmploymentCosts[i] = mEmploymentCosts[i+1];
							mEmploymentCosts[i+1] = ec;
							notSorted = true;
						}
					}
				}
			}
		}

		//---------------------------------------------------------------------
		private void RemoveEmploymentCosts()
		{
			// First remove these things from the DBEs, then clear the list.
			if (mEmploymentCosts != null)
			{
				foreach (EmploymentCost employmentCost in mEmploymentCosts)
				{
					employmentCost.Delete();
				}
				mEmploymentCosts = null;
			}
		}
		//---------------------------------------------------------------------
		private void CreateEmploymentCosts()
		{
			if (mEmploymentCosts == null || mEmploymentCosts.Count == 0)
			{
				// Creating rows must happen on the business-object thread; from any other thread
				// the same method is queued there by name.
				if (BusinessObjectFactory.IsBusinessObjectThread)
				{
					ArrayList list = EmploymentCostFactory.GetFactory().GetBusinessObjects(mJob, "ResourceEmploymentUID", UID);
					// Defaults are created only when the database has no rows for this employment,
					// so existing rows are never duplicated.
					if (list.Count == 0)
					{
						CreateDefaultEmploymentCosts();
						list = EmploymentCostFactory.GetFactory().GetEmploymentCosts(mJob, this);
					}

					// The list is filled with nulls first so each row can be placed by its scale
					// number.
					mEmploymentCosts = new ArrayList(list.Count);
					for (int i = 0; i < list.Count; i++)
					{
						mEmploymentCosts.Add((EmploymentCost)null);
					}

					// must re-order employment costs by ascending scale, because they can come
					// back otherwise
					for (int i = 1; i < list.Count + 1; i++)
					{
						EmploymentCost ec = null;
						for (int j = 0; j < list.Count && ec == null; j++)
						{
							EmploymentCost tempEc = (EmploymentCost)list[j];
							if (tempEc.Scale == i)
							{
								ec = tempEc;
							}
						}
						mEmploymentCosts[i-1] = ec;
					}
					return;
				}
				else
				{
					// The request names this method, so renaming it breaks the queued call.
					BusinessObjectFactory.RequestWork(new Job[] { mJob }, this, "CreateEmploymentCosts", true);
				}
			}
		}

		//---------------------------------------------------------------------
		private void CreateDefaultEmploymentCosts()
		{
			// With a resource there is one row per resource scale, seeded from the resource's
			// costs and billing data. Without a resource a single scale-1 row is created.
			if (mResource != null)
			{
				mEmploymentCosts = new ArrayList(mResource.NumberOfScales);
				for (int i = 1; i < mResource.NumberOfScales + 1; i++)
				{
					mEmploymentCosts.Add(EmploymentCostFactory.GetFactory().CreateEmploymentCost(mJob, this, i));
				}
				UpdateEmploymentCosts();
			}
			else
			{
				EmploymentCost employmentCost = EmploymentCostFactory.GetFactory().CreateEmploymentCost(mJob, this, 1);
			}
		}

		//-------------------------------------------------------------------
		private void UpdateEmploymentCosts()
		{
			// Update the employment cost to match the default costs on the resource.
			if (mResource != null)
			{
				// Only categories the resource contributes to are copied; others keep the row's
				// defaults.
				ArrayList costCategories = mResource.GetCostCategoriesContributedTo();
				foreach (EmploymentCost employmentCost in mEmploymentCosts)
				{
					foreach (CostCategory costCategory in costCategories)
					{
						employmentCost.SetUnitCost(costCategory.Index, mResource.GetUnitCost(employmentCost.Scale, costCategory.Index).StoredValue);
					}
					// Billing columns on the resource are named per scale, e.g. "BillingRate2" for
					// scale 2.
					employmentCost.BillingInfoDriver = mResource.GetColumnInt("BillingInfoDriver" + employmentCost.Scale);
					employmentCost.BillingRate = mResource.GetColumnUnitQuantity("BillingRate" + employmentCost.Scale);
					employmentCost.BillingRateMarkup = mResource.GetColumnUnitQuantity("BillingRateMarkup" + employmentCost.Scale);
					employmentCost.BillingRateMarkupPercent = mResource.GetColumnDouble("BillingRateMarkupPercent" + employmentCost.Scale);
					employmentCost.RefreshBillingInfo();
				}
			}
		}
		//---------------------------------------------------------------------
		private void ClearChildCosts(int scale, CostCategory parent)
		{
			// Recursive: zeroes every descendant of the given category, not just direct children.
			foreach (CostCategory child in parent.Children)
			{
				SetUnitCostDirect(scale, child.Index, 0.0);
				ClearChildCosts(scale, child);
			}
		}

		//-------------------------------------------------------------------
		private void SummarizeCosts(int scale)
		{
			// We don't want a hundred arrays being created while the job is being opened.
			if (mImmediateCosts == null)
			{
				mImmediateCosts = CostCategoryManager.CreateCostsArray();
			}
			if (mSummarizedCosts == null)
			{
				mSummarizedCosts = CostCategoryManager.CreateCostsArray();
			}

			// mImmediateCosts and mSummarizedCosts are static scratch arrays shared by every
			// instance, so the whole copy, summarize and write-back sequence is locked.
			lock (mImmediateCosts)
			{
				// copy the immediate costs into the summarized costs array.
				for (int i = 0; i < mImmediateCosts.Length; i++)
				{
					// Reads the current per-category unit costs for this scale before rolling them
					// up through the category tree.
					mImmediateCosts[i] = GetUnitCost(scale, i).StoredValue;
				}

				CostCategoryManager.Summarize(mImmediateCosts, mSummarizedCosts);

				// copy the summarized costs into the employment costs.
				for (int i = 0; i < mSummarizedCosts.Length; i++)
				{
					// Writes the summarized values back so parent categories hold the sums of
					// their children.
					SetUnitCostDirect(scale, i, mSummarizedCosts[i]);
				}
			}
		}

		//------------------------------------------------
		/// <summary>
		/// Return the worker's compensation primary cost category
		/// </summary>
		private int WorkerCompensationCategoryIndex
		{
			get
			{
				// Cached in a static, so the index is looked up once per process and shared by all
				// employments.
				if (mWorkerCompensationCategoryIndex < 0)
				{
					mWorkerCompensationCategoryIndex = CostCategoryManager.GetCostCategoryIndex("Workers Compensation");
				}

				return mWorkerCompensationCategoryIndex;
			}
		}
		
		//------------------------------------------------
		/// <summary>
		/// Return the labor base primary cost category
		/// </summary>
		private int LaborBaseCategoryIndex
		{
			get
			{
				if (mLaborBaseCategoryIndex < 0)
				{
					mLaborBaseCategoryIndex = CostCategoryManager.GetCostCategoryIndex("Labor Base");
				}

				return mLaborBaseCategoryIndex;
			}
		}
		
		//------------------------------------------------
		/// <summary>
		/// Return the sorted array of category indices that are children of the 
		/// Worker's Compensation category
		/// </summary>
		private int[] WorkerCompensationDependentCategoryIndices
		{
			get
			{
				if (mWorkerCompensationDependentCategoryIndices == null)
				{
					ArrayList dependentIndices = new ArrayList();
					// Collects the ancestors of the worker's comp category, not its children;
					// these are the summary categories whose totals include worker's comp.
					CostCategory parent = CostCategoryManager.GetCostCategory(WorkerCompensationCategoryIndex).Parent;
					
					while (parent != null)
					{
						dependentIndices.Add(parent.Index);
						parent = parent.Parent;
					}
					
					// Sorted so IsWorkerCompDependentCostCategory can use a binary search.
					dependentIndices.Sort();
					mWorkerCompensationDependentCategoryIndices = (int[])dependentIndices.ToArray(typeof(int));
				}
				
				return mWorkerCompensationDependentCategoryIndices;
			}
		}
		
		//------------------------------------------------
		/// <summary>
		/// Return whether costCategoryIndex is an index of a child of the 
		/// Worker's Compensation category
		/// </summary>
		/// <param name="categoryIndex">Index of cost category to check</param>
		/// <returns></returns>
		private bool IsWorkerCompDependentCostCategory(int categoryIndex)
		{
			// Binary search depends on the ascending order built in
			// WorkerCompensationDependentCategoryIndices.
			return Array.BinarySearch<int>(WorkerCompensationDependentCategoryIndices, categoryIndex) >= 0;
		}
		
		//------------------------------------------------
		/// <summary>
		/// Given the labor base cost, return the worker's compensation amount
		/// </summary>
		/// <returns>
		/// double NaN if not custom and have to override on resource,
		/// double value if have to override on this employment
		/// </returns>
		private double GetWorkerCompAmount()
		{
			// Uses scale 0 of the resource's labour base category as the base. Dereferences
			// mResource, so callers must only reach this with a resource set.
			return GetWorkerCompAmount(mResource.GetResourceCostValue(0, LaborBaseCategoryIndex));
		}

		/// <summary>
		/// Worker's comp override amount for a given labour base cost. Returns NaN when the
		/// resource's own cost should be used: the employment overrides resource cost, is not a
		/// labour resource, the resource is awarded, or no override/geographic area is set. The
		/// rate is a percent, so a base of 40.00 at rate 12.5 gives 40.00 * 12.5 / 100 = 5.00. A
		/// zero base returns exactly 0 without looking up the rate.
		/// </summary>
		private double GetWorkerCompAmount(double laborBaseCost)
		{
			double amount = Double.NaN;

			if (
				CanHaveWorkerComp == true && 
				mOverridesResourceCost == false && 
				IsManCountContributor == true && 
				mResource.IsAwarded == false &&
				WorkersCompOverrideUID != Guid.Empty &&
				GeographicAreaUID != Guid.Empty
			)
			{
				WorkersCompOverride wco = WorkersCompOverrideFactory.GetFactory().GetWorkersCompOverride(mJob, WorkersCompOverrideUID);
				if (wco != null)
				{
					amount = (laborBaseCost == 0.0) ? 0.0 : laborBaseCost * wco.GetRate(GeographicAreaUID) / 100.0;
				}
			}

			return amount;
		}

		//-------------------------------------------------------------------
		public double[] GetStoredUnitCostValues(int scale)
		{
			if (!mOverridesResourceCost)
			{
				return mResource.GetStoredUnitCostValues(scale, false);
			}

			if (mEmploymentCosts != null && scale < mEmploymentCosts.Count + 1)
			{
				double[] values = CostCategoryManager.CreateCostsArray();
				for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; i++)
				{
					values[i] = ((EmploymentCost)mEmploymentCosts[scale - 1]).GetUnitCost(i);
				}
				return values;
			}

			return CostCategoryManager.CreateCostsArray();
		}
		//-------------------------------------------------------------------
		// Returns UnitQuantity because we may need to ask the resource stuff too
		public override UnitQuantity GetUnitCost(int scale, int categoryIndex)
		{
			if (!mOverridesResourceCost)
			{
				UnitQuantity cost = null;
				// Without an override, worker's comp is computed here rather than read from the
				// resource, so it follows the cost item's override and the resource's geographic
				// area.
				if (categoryIndex == WorkerCompensationCategoryIndex)
				{
					// special-case: return the calculated probably-custom worker comp amount
					double amount = GetWorkerCompAmount();
					if (!Double.IsNaN(amount))
					{
						// return the calculated worker's compensation amount
						cost = new UnitQuantity(this, amount, ViewDependentValueType.Stored);
					}
				}
				else if (IsWorkerCompDependentCostCategory(categoryIndex))
				{
					// Parent categories of worker's comp hold summed values, so a changed worker's
					// comp amount must be pushed up through them too.
					double newWorkerCompAmount = GetWorkerCompAmount();
					if (!Double.IsNaN(newWorkerCompAmount))
					{
						// special-case: need to recalculate the summarized costs and return the appropriate value
						// find current unit cost of employment for all categories
						double[] values = mResource.GetStoredUnitCostValues(scale, false);
						// overwrite the worker's compensation value with proposed new value
						values[WorkerCompensationCategoryIndex] = newWorkerCompAmount;
						// recalculate the summarized values (synthesize the child categories)
						// we must clone the array values because a side-effect of Summarize is to set the
						// children to the summary values
						CostCategoryManager.Summarize((double[])values.Clone(), values);
						// return the value we want
						cost = new UnitQuantity(this, values[categoryIndex], ViewDependentValueType.Stored);
					}
				}
				
				if (cost == null)
				{
					cost = new UnitQuantity(this, mResource.GetUnitCost(scale, categoryIndex));
				}

				// Subclasses may move the cost to another category; the base implementation
				// returns it unchanged.
				return RecategorizeCost(scale, categoryIndex, cost);
			}

			// Scales are 1-based: scale N reads mEmploymentCosts[N - 1]. A scale above the list
			// count falls through to zero.
			if (mEmploymentCosts != null && scale < mEmploymentCosts.Count + 1)
			{
				return new UnitQuantity(this, ((EmploymentCost)mEmploymentCosts[scale - 1]).GetUnitCost(categoryIndex), ViewDependentValueType.Stored);
			}

			return ZeroUnitQuantityObject;
		}

		//-------------------------------------------------------------------
		public override void SetUnitCost(int scale, int categoryIndex, double newCost)
		{
			SetUnitCost(scale, categoryIndex, newCost, false);
		}

		//-------------------------------------------------------------------
		public override void SetDisplayedUnitCost(int scale, int categoryIndex, double newCost)
		{
			SetUnitCost(scale, categoryIndex, newCost, true);
		}

		//-------------------------------------------------------------------
		private void SetUnitCost(int scale, int categoryIndex, double newCost, bool updateUM)
		{
			// Setting a unit cost always switches the employment into override mode, which loads
			// or creates the per-scale EmploymentCost rows first.
			OverridesResourceCost = true;

			// corner case: if the costitem or job hasn't been fully created or
			// attached for this newly created ResourceEmployment, we haven't
			// yet created the dependent employment costs yet, so we should
			// postpone this effort until we do, because we've blown past
			// the normal check code in the OverridesResourceCost setter.
			EmploymentCost ec = null;
			// Looks up the cost row before the new value is applied, so billing info can be
			// refreshed from the same row afterwards.
			if (scale < mEmploymentCosts.Count + 1)
			{
				ec = (EmploymentCost)mEmploymentCosts[scale - 1];
			}

			if (updateUM)
			{
				// Displayed values are in the view's unit of measure and currency; they are
				// converted to stored units before saving.
				newCost = GetStoredUnitCostValue(newCost);
			}

			SetUnitCostViaHierarchy(scale, categoryIndex, newCost);

			// Summarizing after the write keeps parent categories consistent with the changed
			// child.
			SummarizeCosts(scale);

			if (ec != null)
			{
				ec.RefreshBillingInfo();
			}

			SetCostsDirty();
		}
		//-------------------------------------------------------------------
		private void SetUnitCostViaHierarchy(int scale, int categoryIndex, double newCost)
		{
			OverridesResourceCost = true;

			CostCategory category = CostCategoryManager.GetCostCategory(categoryIndex);
			// A category with an 'Other' child takes its value through that child: the category
			// and its descendants are cleared and the whole amount goes into Other, so the later
			// summarize rebuilds the parent as that amount.
			if (category.Other != null)
			{
				// move existing child costs back to the 'other' category
				SetUnitCostDirect(scale, categoryIndex, 0.0);
				ClearChildCosts(scale, category);
				SetUnitCostDirect(scale, category.Other.Index, newCost);
			}
			else
			{
				SetUnitCostDirect(scale, categoryIndex, newCost);
			}
		}
		//-------------------------------------------------------------------
		protected internal void SetUnitCostDirect(int scale, int categoryIndex, double newCost)
		{
			OverridesResourceCost = true;

			// Scales past the number of EmploymentCost rows are silently ignored.
			if (scale < mEmploymentCosts.Count + 1)
			{
				EmploymentCost employmentCost = (EmploymentCost)mEmploymentCosts[scale - 1];

				employmentCost.SetUnitCost(categoryIndex, newCost);
			}
		}
		//-------------------------------------------------------------------
		internal void SetUnitCosts(int scale, double[] newCosts)
		{
			OverridesResourceCost = true;
			if (scale < mEmploymentCosts.Count + 1)
			{
				EmploymentCost employmentCost = (EmploymentCost)mEmploymentCosts[scale - 1];

				// Only leaf categories are copied; SummarizeCosts below rebuilds the parents.
				foreach (int categoryIndex in CostCategoryManager.ChildCostCategoryIndices)
				{
					employmentCost.SetUnitCost(categoryIndex, newCosts[categoryIndex]);
				}
			}
			SummarizeCosts(scale);
			SetCostsDirty();
		}
		//---------------------------------------------------------------------------------
		public override bool HasUniquePayRules
		{
			get
			{
				// Not delta means the employment matches its defaults, so there are no unique
				// rules.
				if (!IsDelta)
				{
					return false;
				}

				// _NOTE: skip checking quantity utlization counts here, since this is only used by the CostItem's UI
				if (CostItem != null &&
					!IsWorkHoursDelta(CostItem) &&
					CostItem.ShiftsPerDay == ShiftsPerDay &&
					CostItem.DaysPerPeriod == DaysPerWeek &&
					(!IsManCountContributor || !IsPayHoursDelta(CostItem)) &&
					(!IsEquipmentCountContributor || PayHoursRatio == 1))
				{
					// With all hours and calendar settings at default, the only remaining unique
					// rule is a wage-scale split, which exists only for multi-scale resources.
					return NumberOfScales > 1 &&
						(IsScale1CompositeDelta(CostItem) || IsScale2CompositeDelta(CostItem) || IsScale3CompositeDelta(CostItem));
				}

				return true;
			}
		}

		//-------------------------------------------------------------------
		protected override void UpdateIsDeltaInternal(bool updateDeltaTextOnly)
		{
			// Delta tracking is skipped until initialization completes, so partially built objects
			// are not marked as changed.
			if (!mIsInitialized)
			{
				return;
			}

			if (CostItem == null)
			{
				// don't do this if we don't have a CostItem yet
				return;
			}

			// A text-only refresh of an employment that is not delta has nothing to report, so it
			// returns early.
			if (updateDeltaTextOnly && !IsDelta)
			{
				// we don't need to examine the data if we're not already delta
				// this saves time when we get rapid WorkHours updates, because calculating
				// some of the dependent fields can be expensive in time
				return;
			}

			// Rebuilt from scratch on each call so cleared differences drop out.
			mDeltaFields = new HashSet<string>();

			AddIsDelta("WorkHours", IsWorkHoursDelta(CostItem));
			AddIsDelta("CurrencyUID", IsCurrencyDelta());
			AddIsDelta("AccountUID", IsAccountDelta());
			AddIsDelta("CostDriverUID", IsCostDriverDelta());
			AddIsDelta("CostCurveUID", IsCostCurveDelta());
			AddIsDelta("ProductivityFactor", IsProductivityFactorDelta());
			AddIsDelta("ShiftsPerDay", CostItem.ShiftsPerDay != ShiftsPerDay);
			AddIsDelta("DaysPerWeek", CostItem.DaysPerPeriod != DaysPerWeek);
			AddIsDelta("QuantityRollUpUID", IsQuantityRollUpDelta());
			if (NumberOfScales > 1)
			{
				AddIsDelta("Scale1Composite", IsScale1CompositeDelta(CostItem));
				AddIsDelta("Scale2Composite", IsScale2CompositeDelta(CostItem));
				AddIsDelta("Scale3Composite", IsScale3CompositeDelta(CostItem));
			}
			
			if ((CostItem != null) && IsManOrEquipmentCountContributor)
			{
				if (IsManCountContributor)
				{
					AddIsDelta("PayHours", IsPayHoursDelta(CostItem));
				}
				else if (IsEquipmentCountContributor)
				{
					// Equipment has no default pay hours; any pay-to-work ratio other than 1
					// counts as a change.
					AddIsDelta("PayHours", PayHoursRatio != 1);
				}
			}

			mDeltaCostsByScale = null;
			mDeltaBillingFieldsByScale = null;
			// look at the EmploymentCosts
			bool deltaCosts = false;
			bool deltaBillingInfo = false;
			if (mResource != null)
			{
				// One set per resource scale, indexed by scale - 1.
				mDeltaCostsByScale = new HashSet<int>[mResource.NumberOfScales];
				mDeltaBillingFieldsByScale = new HashSet<BillingInfoDrivers>[mResource.NumberOfScales];

				// Loop through the various scales to determine if there's a delta for any scale.
				for (int scale = 1; scale <= mResource.NumberOfScales; scale++)
				{
					double[] employmentCosts = GetStoredUnitCostValues(scale);
					double[] resourceCosts = mResource.GetStoredUnitCostValues(scale, false);

					mDeltaCostsByScale[scale - 1] = new HashSet<int>();
					mDeltaBillingFieldsByScale[scale - 1] = new HashSet<BillingInfoDrivers>();
					
					for (int catIndex = 0; catIndex < CostCategoryManager.NumberOfCostCategories; catIndex++)
					{
						// Costs are compared with a 1e-8 tolerance, so rounding noise does not
						// mark a cost as changed.
						if (Math.Abs(employmentCosts[catIndex] - resourceCosts[catIndex]) > 1e-8)
						{
							mDeltaCostsByScale[scale - 1].Add(catIndex);			
							deltaCosts = true;
						}
					}

					// BillingInfo
					if (Math.Abs(mResource.GetColumnUnitQuantity("BillingRate" + scale).Value - GetBillingRate(scale).Value) > 1e-8)
					{
						mDeltaBillingFieldsByScale[scale - 1].Add(BillingInfoDrivers.Rate);
						deltaBillingInfo = true;
					}

					if (Math.Abs(mResource.GetColumnUnitQuantity("BillingRateMarkup" + scale).Value - GetBillingRateMarkup(scale).Value) > 1e-8)
					{
						mDeltaBillingFieldsByScale[scale - 1].Add(BillingInfoDrivers.MarkupAmount);
						deltaBillingInfo = true;
					}

					if (Math.Abs(mResource.GetColumnDouble("BillingRateMarkupPercent" + scale) - GetBillingRateMarkupPercent(scale)) > 1e-8)
					{
						mDeltaBillingFieldsByScale[scale - 1].Add(BillingInfoDrivers.MarkupPercent);
						deltaBillingInfo = true;
					}
				}

				if (!updateDeltaTextOnly)
				{
					// Override mode follows the comparison: if no cost, billing or currency
					// difference remains, the override turns off and the EmploymentCost rows are
					// deleted.
					OverridesResourceCost = deltaCosts || deltaBillingInfo || IsCurrencyDelta();
				}
			}
			else if (mEmploymentCosts == null)
			{
				if (!updateDeltaTextOnly)
				{
					// With no resource and no cost rows, override mode is forced on, which creates
					// the rows.
					OverridesResourceCost = true;
				}	
			}
			else if (!updateDeltaTextOnly)
			{
				// With no resource, existing rows are the only source of costs, so the flag is set
				// directly without recreating anything.
				mOverridesResourceCost = true;
			}

			// determine if there has been a change that isn't one of the cost driving columns
			// no matter how we got delta, we need to update IsDelta, it was only UpdateIsDeltaText that can return
			// early in this method.
			if (!updateDeltaTextOnly)
			{
				// Only a full update changes IsDelta; text-only updates just refresh the indicator
				// text.
				IsDelta = mDeltaFields.Count > 0 || deltaCosts || deltaBillingInfo;
			}
			// if there has been a change in the employment data, or custom resource cost is being overridden
			IsEmploymentSetupDelta = mDeltaFields.Count > 0;
			IsEmploymentCostDelta = deltaCosts || deltaBillingInfo;

			StringBuilder builder = new StringBuilder();
			// loop through fields
			foreach (string fieldName in mDeltaFields)
			{
				ColumnInfo info = mFactory.GetColumnInfo(fieldName);
				builder.AppendLine(info.CleanCaption);
			}
			// An active override appears in the delta text even when no column differs.
			if (mOverridesResourceCost)
			{
				builder.AppendLine(UIContent.ReadableNameResourceCost);
			}

			mIsDeltaText = builder.ToString();

			// If you add code here that updates commonly-visible columns like header text, be sure to
			// increment the content frame so that open panels will recognize the need to update.

			AddIsDelta("UnitCost", deltaCosts);
			AddIsDelta("UnitCostBilling", deltaBillingInfo);

			if (!updateDeltaTextOnly)
			{
				// Runs last, after quantities and overrides are final, so period ratios use the
				// settled values.
				UpdateQuantitiesFromPeriods();
			}
		}

		//-------------------------------------------------------------------
		public bool IsEmploymentSetupDelta { get; private set; }

		//-------------------------------------------------------------------
		public bool IsEmploymentCostDelta { get; private set; }

		//-------------------------------------------------------------------
		private bool IsCurrencyDelta()
		{
			if (Resource == null)
			{
				return (CurrencyUID != CostItem.CurrencyUID);
			}

			return (CurrencyUID != Resource.CurrencyUID);
		}

		//-------------------------------------------------------------------
		private bool IsAccountDelta()
		{
			if (Resource == null || Resource.AccountUID == Guid.Empty)
			{
				return (AccountUID != CostItem.DefaultAccountUID);
			}

			return (AccountUID != Resource.AccountUID);
		}

		//-------------------------------------------------------------------
		protected virtual bool IsCostDriverDelta()
		{
			if (Resource == null)
			{
				return false;
			}

			return (CostDriverUID != Resource.CostDriverUID);
		}

		//-------------------------------------------------------------------
		private bool IsCostCurveDelta()
		{
			if (Resource == null)
			{
				return (CostCurveUID != CostItem.DefaultCostCurveUID);
			}

			// returns true for an empty CCUID or any CCUID
			// which does not match the Resource
			return (CostCurveUID != Resource.CostCurveUID);
		}

		//-------------------------------------------------------------------
		private bool IsProductivityFactorDelta()
		{
			if (Resource == null)
			{
				return false;
			}

			return IsProductivityFactorEnabled && (Math.Abs(ProductivityFactor - Resource.ProductivityFactor) > 1e-8);
		}

		//-------------------------------------------------------------------
		private bool IsQuantityRollUpDelta()
		{
			if (Resource == null)
			{
				return false;
			}

			return (QuantityRollUpUID != Resource.QuantityRollUpUID);
		}

		//-------------------------------------------------------------------
		public HaulCalculator HaulCalculator
		{
			get
			{
				if (mHaulCalculator == null)
				{
					mHaulCalculator = HaulCalculatorFactory.GetFactory().GetHaulCalculator(mJob, this);
				}
				return mHaulCalculator;
			}
		}
		//---------------------------------------------------------------------------------
		protected override object[] DeleteEx(object caller)
		{
			// Resource, parent and cost item are captured before delete, since PostDelete reads
			// them after the links are gone.
			object[] args = new object[3];
			args[0] = mResource;
			args[1] = Parent as AssemblyEmployment;
			args[2] = CostItem;

			// Only a direct delete zeroes the quantity; a caller handles it itself.
			if (caller == null)
			{
				// set to zero so we don't get confusing messages on overwritten items in the Quantity
				// cache which look just like multiple cost item quantities being set
				// we do this here (only if not being deleted by someone else)
				// because otherwise when we set our quantity we'll 
				// affect the cost item quantity and MTOs associated with the employment
				// causing unneccessary recalcs
				// skip doing this if someone else is deleting us, since they'll 
				// affect the system themselves
				Quantity = (Quantity)CreateViewDependentValue("Quantity", 0, ViewDependentValueType.Stored);
			}

			if (mEmploymentCosts != null)
			{
				foreach (EmploymentCost employmentCost in mEmploymentCosts)
				{
					employmentCost.Delete(this);
				}
			}

			if (HaulCalculator != null)
			{
				HaulCalculator.Delete(this);
			}

            List<Employment> deps = DependentEmployments.ToList();
            // Dependents are deleted one at a time from a copied list.
            while (deps.Count > 0)
            {
                deps[0].Delete(this, true);
				deps.RemoveAt(0);
            }

			return args;
		}
		//---------------------------------------------------------------------------------
		protected override void PostDelete(object caller, object[] args)
		{
			Resource resource = args[0] as Resource;
			// Handlers are removed only when the resource still exists.
			if (resource != null && !resource.IsDeleted)
			{
				RemoveResourceUpdatedHandlers(resource);
				UpdateResourceUtilizationCount(resource);
			}

			AssemblyEmployment assemblyEmployment = args[1] as AssemblyEmployment;
			if (assemblyEmployment != null && !assemblyEmployment.IsDeleting && !assemblyEmployment.IsDeleted)
			{
				assemblyEmployment.UpdateIsDelta();
				assemblyEmployment.RefreshUnitCost();
			}

			base.PostDelete(caller, args);

			CostItem costItemArg = args[2] as CostItem;
			// A detail cost item's costs must be recalculated even when this employment is its
			// child.
			if (costItemArg != null && costItemArg.CostSource.IsDetail)
			{
				// need to do this separately for the rare case that the employment being
				// deleted is a child of the costItem
				SetCostsDirty(costItemArg);
			}
		}

		#region Snapshots

		//------------------------------------------------------------------
		public override bool UseSnapshots
		{
			get { return true; }
		}

		//------------------------------------------------------------------
		protected override void StoreSnapshotEx(Guid snapshotId)
		{
			base.StoreSnapshotEx(snapshotId);
			if (mEmploymentCosts != null)
			{
				Snapshot snapshot = (Snapshot)Snapshots[snapshotId];
				Snapshot[] array = new Snapshot[mEmploymentCosts.Count];
				// The cost rows' snapshots go into the extra info, in list order.
				snapshot.mExtraInfo = array;
				for (int i = 0; i < mEmploymentCosts.Count; i++)
				{
					EmploymentCost ec = (EmploymentCost)mEmploymentCosts[i];
					ec.StoreSnapshot(snapshotId);
					array[i] = (Snapshot)ec.Snapshots[snapshotId];
				}
			}
		}
		//------------------------------------------------------------------
		protected override void RestoreSnapshotEx(Guid snapshotId)
		{
			using (new BatchHelper(mJob, EmploymentCostFactory.GetFactory()))
			{
				Snapshot snapshot = (Snapshot) Snapshots[snapshotId];

				// The delta flag is read from the snapshot before restore overwrites the columns.
				bool wasDelta = (snapshot != null && (bool)((Object[])(snapshot.mColumnValues))[(int)mFactory.mColumnValueIndices["IsDelta"]]);

				// always (re) set resource to what we had, which
				// may cause a recalculation of the employment costs
				// per the current resource choice
				base.RestoreSnapshotEx(snapshotId);

				if (snapshot != null)
				{
					// Only delta or resource-less snapshots restore cost rows; others go back to
					// the resource costs.
					if (wasDelta || mResource == null)
					{
						// doing this in two steps is required, because a clone
						// can have all the employment costs it needs already created
						// there seems to be a performance penalty for deleting all
						// and re-creating the enployment costs
						Snapshot[] array = (Snapshot[])snapshot.mExtraInfo;

						if (array == null)
						{
							RemoveEmploymentCosts();
						}
						else
						{
							// Rows are reused when present and created only when the list is
							// empty.
							if (mEmploymentCosts == null || mEmploymentCosts.Count == 0)
							{
								CreateEmploymentCosts();
							}
							
							// Restore pairs rows by index, so the order must match storage order.
							for (int i = 0; i < mEmploymentCosts.Count; i++)
							{
								((EmploymentCost)mEmploymentCosts[i]).RestoreSnapshot(snapshotId, array[i]);
							}
						}
					}
					else
					{
						OverridesResourceCost = false;
						SetCostsDirty();
					}

					// just to be safe
					UpdateIsDelta();
				}
			}
		}

		//----------------------------------------------
		public override void RemoveSnapshot(Guid snapshotId)
		{
			if (mEmploymentCosts != null)
			{
				foreach (EmploymentCost ec in mEmploymentCosts)
				{
					ec.RemoveSnapshot(snapshotId);
				}
			}
			base.RemoveSnapshot(snapshotId);
		}
		#endregion
		
		#endregion
		#region Get/Set Methods

		//-------------------------------------------------------------------
		private double[] ScaleWeights
		{
			// Cached weights as fractions: composites of 60/30/10 give 0.6/0.3/0.1. A single-scale
			// resource always weighs 1/0/0.
			get
			{
				if (mScaleWeights == null)
				{
					mScaleWeights = new double[3];
					if (NumberOfScales == 1)
					{
						mScaleWeights[0] = 1.0;
						mScaleWeights[1] = 0.0;
						mScaleWeights[2] = 0.0;
					}
					else
					{
						mScaleWeights[0] = Scale1Composite / 100.0;
						mScaleWeights[1] = Scale2Composite / 100.0;
						mScaleWeights[2] = Scale3Composite / 100.0;
					}
				}
				return mScaleWeights;
			}
		}
		
		//------------------------------------------------
		/// <summary>
		/// Return the scale weights (Scale 1-3 Composites as percentages, expressed as Doubles)
		/// </summary>
		/// <returns>3-element array of scale weights, as percentages, expressed as Doubles</returns>
		public double[] GetScaleWeights()
		{
			// Same weights as ScaleWeights, but computed fresh into a new array each call, so
			// callers may change it.
			double[] scaleWeights = new double[3];
			if (NumberOfScales == 1)
			{
				scaleWeights[0] = 1.0;
				scaleWeights[1] = 0.0;
				scaleWeights[2] = 0.0;
			}
			else
			{
				scaleWeights[0] = Scale1Composite / 100.0;
				scaleWeights[1] = Scale2Composite / 100.0;
				scaleWeights[2] = Scale3Composite / 100.0;
			}
			
			return scaleWeights;
		}

		//-------------------------------------------------------------------
		protected internal override int NumberOfScales
		{
			get
			{
				// Without a resource there is one scale.
				if (mResource != null)
				{
					return mResource.NumberOfScales;
				}

				return 1;
			}
		}
		//-------------------------------------------------------------------
		private void SetScalesDirty(int drivingScale, double value)
		{
			// The old scale values are captured before the write so an undo request can restore
			// all three together.
			double[] oldScaleValues = { Scale1Composite, Scale2Composite, Scale3Composite };
			IRequest scaleRequest = null;
			// Undo is registered only for direct user changes, not while an undo itself is being
			// replayed.
			if (BusinessObjectFactory.CurrentColumnChangeRequest != null && BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
			{
				scaleRequest = BusinessObjectFactory.GetWorkRequest(new Job[] { mJob }, this, "SetScalesDirty", false, true, false, false, "Undo setting Scales Composite on " + this, null, new object[]{-1, oldScaleValues});
			}
			// Scale columns are named "Scale1Composite" to "Scale3Composite", so a 0-based driving
			// scale of 1 writes Scale2Composite.
			if (SetColumnValueDirect(String.Format("Scale{0}Composite", drivingScale + 1), value))
			{
				if (scaleRequest != null)
				{
					mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, scaleRequest);
				}
				// The other two scales are then rebalanced against the new value.
				SetScalesDirty(drivingScale, new double[] { Scale1Composite, Scale2Composite, Scale3Composite });
			}
		}
		//-------------------------------------------------------------------
		private void SetScalesDirty(int drivingScale, double[] scales)
		{
			// A driving scale of -1, as used by the undo request, skips validation and writes the
			// values unchanged.
			if (drivingScale >= 0)
			{
				JobValidationUtilities.ValidateWageScale(drivingScale, scales);
			}

			SetColumnValueDirect("Scale1Composite", scales[0]);
			SetColumnValueDirect("Scale2Composite", scales[1]);
			SetColumnValueDirect("Scale3Composite", scales[2]);
			// Cleared so ScaleWeights is rebuilt from the new percentages on next read.
			mScaleWeights = null;

			UpdateIsDelta();
			SetCostsDirty();
		}
		//---------------------------------------------------------------------
		// This differs from GetUnitCost in that it takes the cost item's time factor
		// into account.
		//
		public override double GetEmployedCost(int costCategoryIndex)
		{
			return GetEmployedCost(costCategoryIndex, GetUnitCost(costCategoryIndex), GetCostFactor());
		}

		//---------------------------------------------------------------------
		internal double GetCostFactor()
		{
			// Hourly resources are costed by actual pay hours. Duration-driven resources use
			// quantity * cost item hours * man-hour factor * productivity: 2 units * 8 h * 1.0 *
			// 1.25 = 20. Otherwise quantity alone is used.
			if (IsHourly)
			{	
				return ActualPayHours;
			}
			else if (CostDriver.IsDuration)
			{
				return Quantity.StoredValue * CostItem.Hours * CostItem.ManHourFactorComposite * ProductivityFactor;
			}
			else
			{
				return Quantity.StoredValue;
			}
		}

		//---------------------------------------------------------------------
		private double GetEmployedCost(int costCategoryIndex, double costCategoryUnitCost, double factor)
		{
			return costCategoryUnitCost * factor;
		}
		//-------------------------------------------------------------------
		public override double GetUnitCost(int costCategoryIndex)
		{
			// Weighted across the three scales: costs 30/40/50 at weights 0.5/0.5/0 give 35.
			double unitCost = 0.0;

			for (int scale = 0; scale < ScaleWeights.Length; scale++)
			{
				unitCost += GetUnitCost(scale + 1, costCategoryIndex).StoredValue * ScaleWeights[scale];
			}

			return unitCost;
		}

		//-------------------------------------------------------------------
		public override void GetCostContribution(double[] costs, bool updateTotalCost, bool useBillingRates, int[] resourceTypesToExclude)
		{
			// Writing totals back changes columns, which is only allowed on the business-object
			// thread.
			if (updateTotalCost && !BusinessObjectFactory.IsBusinessObjectThread)
			{
				throw new ApplicationException("Attempt to call GetCostContribution with updateTotalCost = true from a non-BO thread");
			}

			if ((resourceTypesToExclude != null) && (Array.IndexOf(resourceTypesToExclude, ResourceTypeUID) > -1))
			{
				return;
			}

			double factor = GetCostFactor();		// this'll be called only once
			double ccUnitCost = 0;						// cost category unit cost
			double ccCost = 0;						// cost category total cost
			double computedUnitCost = 0;
			double computedTotalCost = 0;
			IList<CostCategory> costCategories = CostCategoryManager.CostCategories;
			// Costs are added only when the caller's array covers every category; a shorter or
			// null array still lets totals be computed.
			bool addToCosts = (costs != null) && (costs.Length >= costCategories.Count);

			// if we want to reuse this info, then I think we could run this the first time and cache
			// the results; alternatively, we could return an scale-weighted Costs array, and the
			// caller could directly cache the info

			if (mOverridesResourceCost)
			{
				if (mEmploymentCosts != null)
				{
					// correct for error on setting resource type, causing us to index out of bounds
					for (int scale = 0; scale < ScaleWeights.Length && scale < mEmploymentCosts.Count; scale++)
					{
						EmploymentCost employmentCost = (EmploymentCost)mEmploymentCosts[scale];
                        // Use markup if we've got a rate that's legit - i.e. we are using Labor, and not a catch-all miscellaneous rate like Other.
						if (!useBillingRates || employmentCost.GetUnitCost(0) != 0)
						{
							// Markup is a percent: 15 gives a multiplier of 1.15.
							double multiplier = 1.0 + employmentCost.BillingRateMarkupPercent / 100.0;
							foreach (CostCategory costCategory in costCategories)
							{
								int idx = costCategory.Index;
								ccCost = 0;
								ccUnitCost = employmentCost.GetUnitCost(idx) * ScaleWeights[scale];
								if (useBillingRates)
								{
									ccUnitCost = ccUnitCost * multiplier;
								}
								ccCost += ccUnitCost;
								double tempCost = ccCost * factor;
								if (addToCosts)
								{
									costs[idx] += tempCost;
								}
								// Totals add only leaf categories; parents already hold their
								// children's sums and would double-count.
								if (updateTotalCost && !costCategory.HasChildren)
								{
									// we compute the UC total from the summarized costcategory values,
									// because our logic to ignore categories which have children
									// differs
									computedUnitCost += ccCost;
									computedTotalCost += tempCost;
								}
							}
						}
						else
						{
							// If the mean BillingRate is 0, then it's possible we were set to use billing rates on
							// Other as the cost category (only mandatory rate).
							// Rather than set all costs to zero, the we have to find the Other record,
							// and set the costs that way.
							int index = (mResource == null) ? CostCategoryManager.GetCostCategory("Undefined Total").Index : mResource.GetDefaultBillingRateCategoryIndex();							
							ccUnitCost = employmentCost.BillingRate.StoredValue * ScaleWeights[scale];
							double tempCost = ccUnitCost * factor;
							if (addToCosts)
							{
								costs[index] += tempCost;
								// Summarized right away so parent categories include the flat rate
								// just added.
								CostCategoryManager.Summarize(costs);
							}
							if (updateTotalCost)
							{
								computedUnitCost += ccUnitCost;
								computedTotalCost += tempCost;
							}
						}
					}
				}
			}
			else
			{
				// Without an override, costs come from the resource's composite across the scale
				// weights.
				double[] unitCosts = mResource.GetCompositeUnitCosts(ScaleWeights, useBillingRates);

				// Only calculate worker comp for immediate costs, not already summarized costs.  Costs are assumed to be only immediate costs.
				// if this is a custom hourly rate (non-Resource employment), we don't need to do any of this
				double newWorkerComp = Double.NaN;
				// Worker's comp is not applied to billing rates.
				if (!useBillingRates)
				{
					newWorkerComp = GetWorkerCompAmount();
				}

				if (!Double.IsNaN(newWorkerComp))
				{
					// Set the worker comp.
					unitCosts[WorkerCompensationCategoryIndex] = newWorkerComp;

					// Re-summarized.
					CostCategoryManager.Summarize((double[])unitCosts.Clone(), unitCosts);
				}

				RecategorizeCosts(unitCosts);

				foreach (CostCategory cc in costCategories)
				{
					int index = cc.Index;
					ccUnitCost = unitCosts[index];
					double tempCost = ccUnitCost * factor;
					if (addToCosts)
					{
						costs[index] += tempCost;
					}
					if (updateTotalCost && !cc.HasChildren)
					{
						computedUnitCost += ccUnitCost;
						computedTotalCost += tempCost;
					}
				}
			}

			// send computed total to employment for update
			if (updateTotalCost)
			{
				if (useBillingRates)
				{
					UnitCostBilling = (UnitQuantity)CreateViewDependentValue("UnitCostBilling", computedUnitCost, ViewDependentValueType.Stored);
					TotalCostBilling = computedTotalCost;
				}
				else
				{
					UnitCost = (UnitQuantity)CreateViewDependentValue("UnitCost", computedUnitCost, ViewDependentValueType.Stored);
					TotalCost = computedTotalCost;
					
					// set estimated (employed) fuel cost
					FuelTotalCost = GetEmployedFuelCost(0);
				}
			}
		}

		//-------------------------------------------------------------------
		public override void GetCostContribution(double[] costs, double factor)
		{
			CostDriver costDriver = CostDriver;

			double unitCost;

			// factor replaces GetCostFactor here; costDriver is not used.
			for (int costCategoryIndex = 0; costCategoryIndex < CostCategoryManager.NumberOfCostCategories; costCategoryIndex++)
			{
				unitCost = GetUnitCost(costCategoryIndex);

				double employedCost = GetEmployedCost(costCategoryIndex, unitCost, factor);
				costs[costCategoryIndex] += employedCost;
			}

		}

		//---------------------------------------------------------------------
		// Specialization - from Employment base
		public override Resource Resource
		{
			get
			{
				return mResource;
			}
			set
			{
				if (value != null)
				{
					ResourceUID = value.UID;
				}
				else
				{
					ResourceUID = Guid.Empty;
				}
			}
		}

		//-------------------------------------------------------------------
		public override bool IsResourceUIDEnabled
		{
			get { return true; }
		}

		//-------------------------------------------------------------------
		protected internal override void SetResourceUID(Guid newValue, bool force)
		{
			IRequest request = null;
			// Undo is recorded only when the first resource is set, and not while an undo is being
			// replayed.
			if (BusinessObjectFactory.CurrentColumnChangeRequest != null && BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty && mResource == null)
			{
				Resource tempResource = ResourceFactory.GetFactory().GetResource(mJob, newValue);
				if (tempResource != null)
				{
					// View-dependent values are reduced to their stored numbers so the undo
					// request holds plain values independent of the current view.
					object[] columnValues = (object[])mCurrentColumnValues.Clone();
					foreach (int index in mFactory.ViewDependentColumnIndices)
					{
						if (columnValues[index] != null)
						{
							columnValues[index] = ((IViewDependentValue)columnValues[index]).StoredValue;
						}
					}
					request = BusinessObjectFactory.GetWorkRequest(new Job[] { mJob }, this, "SetResourceUID", false, true, false, false, "Undo setting resource on " + this, null, new object[]{Guid.Empty, force, columnValues});
				}
			}
			if (request != null)
			{
				mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, request);
			}
			SetResourceUID(newValue, force, null);
		}

		//-------------------------------------------------------------------
		private void SetResourceUID(Guid newValue, bool force, object[] columnValues)
		{
			SetResourceUID(newValue, force, columnValues, false);
		}

		//-------------------------------------------------------------------
		internal void Update(Guid newValue)
		{
			SetResourceUID(newValue, true, null, true);
		}

		//-------------------------------------------------------------------
		protected internal override void SetResourceUID(Guid newValue, bool force, bool overwriteSetup)
		{
			SetResourceUID(newValue, force, null, overwriteSetup, true);
		}

		//-------------------------------------------------------------------
		private void SetResourceUID(Guid newValue, bool force, object[] columnValues, bool overwriteSetup)
		{
			SetResourceUID(newValue, force, columnValues, overwriteSetup, false);
		}

		//---------------------------------------------------------------------
		void SetResourceUID(Guid newValue, bool force, object[] columnValues, bool overwriteSetup, bool isSwap)
		{
			// Old values are saved before the resource column changes so they can be restored
			// after a swap between incompatible units.
			Resource oldResource = mResource;
			double quantityLessWaste = QuantityLessWaste.Value;
			double wastePercent = WastePercent;

			bool wasManCount = IsManCountContributor;
			bool wasEquipmentCount = IsEquipmentCountContributor;

			// we use set column value direct, just to set the value and don't want to refresh before we
			// are done, because the resource sets the children on the first set anyway
			//
			// Do not set the Resource here because reconciliation engine can't handle the record not existing on the PGF.
			SetColumnValueDirect("ResourceUID", ConvertGuid(newValue));

			mResource = ResourceFactory.GetFactory().GetResource(mJob, ResourceUID);

			// Nothing is rebuilt when the same resource is chosen again unless force is set.
			if (force || (mResource != oldResource))
			{
				// isFirstSet only applies to activtiies, not man/equip employments, who always remember their old resource pick.
				// don't do the normal behavior of using the costitem's, because we are not
				// actually transferring from one resource to another, we are starting with a clean
				// resource employment, so the ohter employed resources are the models for this type of resource.
				bool isFirstSet = false;
				// don't mock these overwrite-setup giving settings for assembly employments, this should always be true
				if (!overwriteSetup && !(CostItem is UtilizationDependentCostItemBase))
				{
					// The stored user choice decides whether to keep the current setup; no stored
					// answer means keep it.
					object res = BusinessObjectFactory.GetUserResponse(ResourceEmployment.KeepSetupWhenReplacingResourceCode);
					isFirstSet = res == null || (bool)res;
				}

				// For a swap, overwriteSetup alone decides, ignoring the stored user choice.
				if (isSwap)
				{
					isFirstSet = !overwriteSetup;
				}

				// we must remove these before initializing the new resource, or otherwise
				// we'll end up in Init twice, this can mess up our Quantity going from 
				// lump sum to non-lump sum resouce 
				RemoveResourceUpdatedHandlers(oldResource);
				AddResourceUpdatedHandlers();

				using (new BatchHelper(mJob, mFactory))
				{
					using (new BatchHelper(mJob, EmploymentCostFactory.GetFactory()))
					{
						// remove this, because new resource is loaded
						mEmploymentCosts = null;
						// set to false, since we are going to delete all employment costs
						mOverridesResourceCost = false;

						// Remove all EmploymentCosts, because resource just changed and they are invalid.
						ArrayList list = EmploymentCostFactory.GetFactory().GetEmploymentCosts(mJob, this);
						while (list.Count > 0)
						{
							((BusinessObject)list[0]).Delete();
						}
					}

					// suppress handling of auto-connect check from QuantityRollup behavior
					CostItem.IgnoreManEquipCountChanged = true;

					if (mResource == null)
					{
						// Values from a captured column array restore the employment to how it was
						// before a resource was set; this is the undo path from SetResourceUID
						// with a column array.
						if (columnValues != null)
						{	// legacy mocking
							SetColumnValueDirect("Code", columnValues[(int)mFactory.mColumnValueIndices["Code"]]);
							SetColumnValueDirect("ResourceTypeUID", columnValues[(int)mFactory.mColumnValueIndices["ResourceTypeUID"]]);
							SetColumnValueDirect("ResourceType", columnValues[(int)mFactory.mColumnValueIndices["ResourceType"]]);
							SetColumnValueDirect("Description", columnValues[(int)mFactory.mColumnValueIndices["Description"]]);
							SetColumnValueDirect("UnitOfMeasureUID", columnValues[(int)mFactory.mColumnValueIndices["UnitOfMeasureUID"]]);
							SetColumnValueDirect("AlternateUnitOfMeasureUID", columnValues[(int)mFactory.mColumnValueIndices["AlternateUnitOfMeasureUID"]]);
							SetColumnValueDirect("UserTag1UID", columnValues[(int)mFactory.mColumnValueIndices["UserTag1UID"]]);
							SetColumnValueDirect("UserTag2UID", columnValues[(int)mFactory.mColumnValueIndices["UserTag2UID"]]);
							SetColumnValueDirect("UserTag3UID", columnValues[(int)mFactory.mColumnValueIndices["UserTag3UID"]]);
						}
						else
						{	// empty setup
							SetColumnValueDirect("Code", null);
							SetColumnValueDirect("ResourceTypeUID", 0);
						}
					}
					else
					{
						SetColumnValueDirect("Code", mResource.Code);
						SetColumnValueDirect("ResourceTypeUID", mResource.ResourceType);
						SetColumnValueDirect("ResourceType", mResource.ReadableName);
						SetColumnValueDirect("Description", mResource.Description);
						SetUnitOfMeasure(mResource);				// this is also done in Init, just to capture the the resource being set on cost item create

						if (!isFirstSet)
						{
							SetColumnValueDirect("UserTag1UID", mResource.UserTag1UID);
							SetColumnValueDirect("UserTag2UID", mResource.UserTag2UID);
							SetColumnValueDirect("UserTag3UID", mResource.UserTag3UID);
							SetColumnValueDirect("QuantityRollUpUID", mResource.QuantityRollUpUID);
						}
					}

					// update isHourly flag state
					CalcIsHourly();

					// Wage scale splits are reset when forced, when either side has no resource,
					// or when the scale count changes, since old splits may not fit the new
					// resource.
					if (force
						 || (mResource == null || oldResource == null)
						 || (mResource.NumberOfScales != oldResource.NumberOfScales))
					{
						// This will overwrite msl on wage scales from the previous resource,
						// since the new resource may not have 3 scales as the old one did.
						SetScalesFromCostItem(CostItem);
					}

					// do this to all cases, because JobDurationDriven won't happen if Quantity is at 0
					foreach (Employment employment in DependentEmployments.ToList())
					{
						employment.Delete(this);
					}

					if (mResource != null)
					{
						// we only want to change the stuff here if the resource is being pick first time,
						// if we are swapping resources, then we want to leave everything like it is

						if (oldResource == null || !isFirstSet)
						{
							// we'll really only have one costdriver, so we'll take it from that
							CostDriver = GetDefaultCostDriver();

							if (oldResource == null)
							{
								// oldResource == null is only for upgrade
								if (IsManCountContributor)
								{
									SetColumnValueDirect("PayHours", CostItem.DefaultPayHours);
								}
								else
								{
									SetColumnValueDirect("PayHours", CostItem.DefaultWorkHours);
								}
							}

							SetColumnValueDirect("ProductivityFactor", mResource.ProductivityFactor);
							ResetQuantity();
						}
						else if (!mResource.Quantity.IsCompatible(oldResource))
						{
							// some of the preceding actions may clobber our quantity settings
							// so we store this and re-set at the end if neccessary
							QuantityLessWaste = (Quantity)CreateViewDependentValue("QuantityLessWaste", quantityLessWaste, ViewDependentValueType.Display);
							WastePercent = wastePercent;
						}

						if (wasManCount || IsManCountContributor)
						{
							// update item derived data (e.g. man count, actual hours) after all the stuff is set
							CostItem.HandleManCountChanged(false);
						}
						if (wasEquipmentCount || IsEquipmentCountContributor)
						{
							CostItem.HandleEquipmentCountChanged(false);
						}

						// if the old resource was not null and we are not overwriting a recently
						// cloned resource employment, set some extra things
						if (oldResource != null && !isFirstSet)
						{
							// set these things to the cost items defaults
							// but only if we have an oldResource (we are not setting the resource initially)
							// and if the old stuff has not been set because we are cloning and overwriting
							CostItem ci = CostItem;

							SetColumnValueDirect("WorkHours", GetDefaultWorkHours(ci));
							if (IsManCountContributor)
							{
								SetColumnValueDirect("PayHours", GetDefaultPayHours(ci));
							}
							else
							{
								SetColumnValueDirect("PayHours", GetDefaultWorkHours(ci));
							}

							// we'll calculate this directly if we are not a costdriver driven from utilization.
							if (!(CostItem is UtilizationDependentCostItemBase) && CostDriver.IsDuration)
							{
								SetColumnValueDirect("ActualWorkHours", ci.Hours * ci.ManHourFactorComposite * Quantity.Value * ProductivityFactor);
							}

							SetColumnValueDirect("ActualPayHours", ActualWorkHours * PayHoursRatio);

							SetScalesFromCostItem(ci);
							// setting these defaults here from the CostItem

							CurrencyUID = (mResource == null) ? ci.CurrencyUID : mResource.CurrencyUID;
							AccountUID = (mResource == null || mResource.AccountUID == Guid.Empty) ? ci.DefaultAccountUID : mResource.AccountUID;
							CostCurveUID = (mResource == null) ? ci.DefaultCostCurveUID : mResource.CostCurveUID;
							SetColumnValueDirect("DaysPerWeek", ci.DaysPerPeriod);
							SetColumnValueDirect("ShiftsPerDay", ci.ShiftsPerDay);

						}
					}
					else
					{
						if (columnValues != null)
						{	// legacy mocking
							CurrencyUID = (Guid)columnValues[(int)mFactory.mColumnValueIndices["CurrencyUID"]];
							CostDriverUID = (Guid)columnValues[(int)mFactory.mColumnValueIndices["CostDriverUID"]];
							CostCurveUID = (Guid)columnValues[(int)mFactory.mColumnValueIndices["CostCurveUID"]];
							AccountUID = (Guid)columnValues[(int)mFactory.mColumnValueIndices["AccountUID"]];
							Quantity = (Quantity)CreateViewDependentValue("Quantity", (double)columnValues[(int)mFactory.mColumnValueIndices["Quantity"]], ViewDependentValueType.Stored);

							// update item derived data (e.g. man count, actual hours) after all the stuff is set
							if (wasManCount)
							{
								CostItem.HandleManCountChanged(false);
							}
							if (wasEquipmentCount)
							{
								CostItem.HandleEquipmentCountChanged(false);
							}

							// copy part of the code above
							SetColumnValueDirect("WorkHours", columnValues[(int)mFactory.mColumnValueIndices["WorkHours"]]);
							SetColumnValueDirect("PayHours", columnValues[(int)mFactory.mColumnValueIndices["PayHours"]]);
							SetColumnValueDirect("ActualWorkHours", columnValues[(int)mFactory.mColumnValueIndices["ActualWorkHours"]]);
							SetColumnValueDirect("ActualPayHours", columnValues[(int)mFactory.mColumnValueIndices["ActualPayHours"]]);
							SetColumnValueDirect("DaysPerWeek", columnValues[(int)mFactory.mColumnValueIndices["DaysPerWeek"]]);
							SetColumnValueDirect("ShiftsPerDay", columnValues[(int)mFactory.mColumnValueIndices["ShiftsPerDay"]]);
						}
					}

					// Hauling may not apply to the new resource.
					DeleteHaulCalculatorIfNotSupported();

					// must set QuantityRollUpUID after DeleteHaulCalculatorIfNotSupported
					// to prevent LaborByMileageFactor check prevent original QuantityRollUpUID from updating
					if (!CanHaveRollUp)
					{
						QuantityRollUpUID = Guid.Empty;
					}

					// must do this in case the Resource has changed to remove/add custom cost flag (IsEmployedResource) to maintenance costs
					((EmploymentFactory)mFactory).CreateMaintenanceLaborAssemblyEmployment(mJob, this);

					foreach (Employment employment in DependentEmployments)
					{
						employment.OnOwnerEmploymentActualHoursChanged();
					}

					// update to normal state
					CostItem.UpdateDisplayedManAndEquipmentCount();
					CostItem.IgnoreManEquipCountChanged = false;

					// update the utilization indicators in the spreadsheet
					UpdateResourceUtilizationCount();

					// The old resource's usage count also changes, since it lost this employment.
					if (oldResource != null && oldResource != mResource)
					{
						UpdateResourceUtilizationCount(oldResource);
						// This is needed to force an update of the delta indicator on Spreadsheets.
						AssemblyEmployment ae = Parent as AssemblyEmployment;
						if (ae != null && !ae.IsDeleted)
						{
							ae.UpdateIsDelta();
						}
					}

					// this'll determine if any base costs override existing resource costs
					UpdateIsDelta();

					// Cleared because fuel categories depend on the resource's fuel field.
					mFuelCategories = null;
					UpdateFuelAccountFields();

					SetCostsDirty();

					RefreshWorkersCompValues();
				}
			}
		}
		//---------------------------------------------------------------------
		private void DeleteHaulCalculatorIfNotSupported()
		{
			// delete hauling if not supported (upon resource change)
			if (HaulCalculator != null &&  !CostItemServices.HaulCalculator.IsSupported(this))
			{
				HaulCalculator.Delete(this);
			}
		}
		#endregion
		#region Column Wrappers
		//-------------------------------------------------------------------
		// specialization for resource employment, prefer the resource code
		// to the local code value, this is just in case the code changed
		public override string Code
		{
			get
			{
				if (mResource != null)
				{
					return mResource.Code;
				}
				return null;
			}
			set { base.Code = value; }
		}

		//-------------------------------------------------------------------
		public override Quantity Quantity
		{
			get
			{
				return base.Quantity;
			}
			set
			{
				using (new BatchHelper(mJob, mFactory))
				{
					Quantity oldQuantity = Quantity;

					// Follow-on work runs only when the value actually changes.
					if (SetColumnValueDirect("Quantity", value))
					{
						// Included the new resource employment waste and quantity
						// compatibility check on Resource loading and Quantity update
						if (!IsWasteEnabled)
						{
							SetColumnValueDirect("QuantityLessWaste", value.Clone());
						}
						else if(BusinessObject.IsZero(value))
						{
							QuantityLessWaste = new Quantity(this);
						}
						else if(BusinessObject.IsZero(QuantityLessWaste))
						{
							// With a known waste percent, quantity less waste is back-computed:
							// 110 at 10% waste gives 100.
							QuantityLessWaste = value / (1 + WastePercent / 100) ;
						}
						else
						{
							// With both quantities known, waste is recomputed instead: 115 over
							// 100 gives 15%.
							WastePercent = GetGoodValue((100 * ((value / QuantityLessWaste) - 1)));
						}

						bool forceUpdate = false;
						bool forceCalc = false;

						bool costDriverDuration = CostDriver.IsDuration;
						
						// this must be set for contributing people to get the
						// updated production rates 
						CostItem.IgnoreManEquipCountChanged = true;
						HandleManEquipmentCounts(false, true);
						CostItem.IgnoreManEquipCountChanged = false;

                        // When a labour count change also changes days, the cost item recalculates
                        // itself, so no forced recalc happens here.
                        if (!IsManCountContributor || !CostItem.ChangeDaysWhenManCountChanges)
						{
							// force calculate actual hours per the actual non lump sum quantity
							if (costDriverDuration)
							{
								forceCalc = true;
							}

							// force recalc of costs
							forceUpdate = true;
						}

						// we only want to calculate the actual hours for a resource with 
						// a non-lump-sum cost driver
						if (forceCalc)
						{
							// only call CanHaveHours if CostItem Hours has not been set (as appropriate for CostCodeSetup i.e. when Hours == 0)
							if (CostItem.Hours == 0)
							{
								CostItem.CalculateCanHaveHours();
							}
							// Forman is a hourly employment, so its actual hours must be updated when his quantity changes.
							SetActualWorkHours();
						}
						else if (forceUpdate)
						{
							SetCostsDirty();
						}

						AssemblyEmployment ae = Parent as AssemblyEmployment;
						if (ae != null)
						{
							ae.RefreshUnitCost();
							ae.UpdateIsDelta();
						}

						// update the utilization indicators in the spreadsheet
						UpdateResourceUtilizationCount();

						if (AccountUID != Guid.Empty)
						{
							AccountFactory.GetFactory().GetAccount(mJob, AccountUID).OnUtilizationUpdated(true, false);
						}

						// force recalculation of hours wherever employment's quantity is saved as a percent of quantity
						// is saved as a factor (ratio) of quantity
						SavedQuantityRatio = ZeroQuantityObject;
					}
				}
			}
		}

		//-------------------------------------------------------------------
		public override double WastePercent
		{
			get
			{
				return base.WastePercent;
			}
			set
			{
				if (SetColumnValueDirect("WastePercent", value))
				{
					// Quantity follows waste: 100 less waste at 5% gives 105.
					Quantity = QuantityLessWaste * (1 + (WastePercent / 100));
				}
			}
		}

		//-------------------------------------------------------------------
		public override double ProductivityFactor
		{
			get
			{
				return base.ProductivityFactor;
			}
			set
			{
				using (new BatchHelper(mJob, mFactory))
				{
					if (SetColumnValueDirect("ProductivityFactor", value))
					{
						SetActualWorkHours();
						// UnitCost is affected when manhour rates are employee based.
						UpdateIsDelta();
					}
				}
			}
		}

		//---------------------------------------------------------------------
		internal void SetActualWorkHours()
		{
			// calculate when the CostDriver is a duration type, including lump sum, no variety weight.
			if (CostDriver.IsDuration)
			{
				// Duration hours are quantity * cost item hours * man-hour factor * productivity:
				// 3 * 10 * 1 * 1 = 30.
				ActualWorkHours = Quantity.Value * CostItem.Hours * CostItem.ManHourFactorComposite * ProductivityFactor;				
			}	
			else if (!IsHourly)
			{
				// A non-hourly, non-duration resource has no hours. Hourly hours are left as
				// entered.
				ActualWorkHours = 0;
			}
			
		}


		//-------------------------------------------------------------------
		public override Quantity QuantityLessWaste
		{
			get { return base.QuantityLessWaste; }
			set
			{
				if (SetColumnValueDirect("QuantityLessWaste", value))
				{
					// Quantity follows quantity less waste with the current waste percent.
					Quantity = value * (1 + (WastePercent / 100));
				}
			}
		}

		//-------------------------------------------------------------------
		public override double Scale1Composite
		{
			get
			{
				if (IsScale1CompositeEnabled)
				{
					return GetColumnDouble("Scale1Composite");
				}
				
				// Resources without three scales always read 100/0/0, whatever is stored.
				return 100.0;
			}
			set
			{
				if (IsScale1CompositeEnabled)
				{
					SetScalesDirty(0, value);
				}
				else
				{
					SetColumnValueDirect("Scale1Composite", 100.0);
				}
			}
		}

		//-------------------------------------------------------------------
		[DatabaseColumn("Scale2Composite", SqlDbType.Float, 8, HumanReadableIndex = 17, DecimalPrecision = DecimalPrecision.MED, FieldFormat = FieldFormat.Percent, EnablingProperty = "IsScale2CompositeEnabled")]
		public override double Scale2Composite
		{
			get
			{
				if (IsScale2CompositeEnabled)
				{
					return GetColumnDouble("Scale2Composite");
				}
				
				return 0.0;
			}
			set
			{
				if (IsScale2CompositeEnabled)
				{
					SetScalesDirty(1, value);
				}
				else
				{
					SetColumnValueDirect("Scale2Composite", 0.0);
				}
			}
		}

		//-------------------------------------------------------------------
		[DatabaseColumn("Scale3Composite", SqlDbType.Float, 8, HumanReadableIndex = 18, DecimalPrecision = DecimalPrecision.MED, FieldFormat = FieldFormat.Percent, EnablingProperty = "IsScale3CompositeEnabled")]
		public override double Scale3Composite
		{
			get
			{
				if (IsScale3CompositeEnabled)
				{
					return GetColumnDouble("Scale3Composite");
				}
				
				return 0.0;
			}
			set
			{
				if (IsScale3CompositeEnabled)
				{
					SetScalesDirty(2, value);
				}
				else
				{
					SetColumnValueDirect("Scale3Composite", 0.0);
				}
			}
		}

		//-------------------------------------------------------------------
		protected internal override void SetScaleComposites(int drivingScale, double[] values)
		{
			if (NumberOfScales == 3)
			{
				// Only a real change reaches validation and the recalc chain.
				if (Scale1Composite != values[0] || Scale2Composite != values[1] || Scale3Composite != values[2])
				{
					SetScalesDirty(drivingScale, values);
				}
			}
		}

		public override bool IsScale1CompositeEnabled
		{
			get { return NumberOfScales == 3; }
		}

		public override bool IsScale2CompositeEnabled
		{
			get { return NumberOfScales == 3; }
		}

		public override bool IsScale3CompositeEnabled
		{
			get { return NumberOfScales == 3; }
		}

		public override bool IsWasteEnabled
		{
			get
			{
				// Is Resource employment
				// [Production rate takeoffs, lab hours from materials, P factor, waste ignored]
				if (CostItem is DependentCostItemBase)
				{
					return false;
				}

				return Resource == null || Resource.CanHaveWaste;
			}
		}

		public override bool IsProductivityFactorEnabled
		{
			get
			{
				// Productivity applies only to cost item type 1 with a duration cost driver.
				if (CostItem?.CostItemType != (int)CostItem.CostItemTypes.CostItem)
				{
					return false;
				}

				return CostDriver?.IsDuration ?? false;
			}
		}

		//-------------------------------------------------------------------
		public override double WorkHours
		{
			get
			{
				return base.WorkHours;
			}
			set
			{
				if (SetColumnValueDirect("WorkHours", value))
				{
					// check IsManOrEquipmentCountContributor - don't set PayHours if false
					if (IsManOrEquipmentCountContributor)
					{
						// Actual pay hours follow work hours through the pay-to-work ratio.
						if (SetColumnValueDirect("ActualPayHours", ActualWorkHours * PayHoursRatio))
						{
							SetCostsDirty();
						}
						UpdateIsDelta();
					}
					else
					{
						// Non-contributors keep pay hours equal to work hours, so their ratio
						// stays 1.
						SetColumnValueDirect("PayHours", value);
					}
				}
			}
		}

		//-------------------------------------------------------------------
		public override double PayHours
		{
			get
			{
				return base.PayHours;
			}
			set
			{
				// Pay hours can be changed only for labour and equipment; otherwise the value is
				// dropped.
				if (IsManOrEquipmentCountContributor && SetColumnValueDirect("PayHours", value))
				{
					if (SetColumnValueDirect("ActualPayHours", ActualWorkHours * PayHoursRatio))
					{
						SetCostsDirty();
					}
					UpdateIsDelta();
				}
			}
		}

		//-------------------------------------------------------------------
		public override double PayHoursRatio
		{
            // Ratio of pay to work hours: 10 pay over 8 work gives 1.25. Non-contributors always
            // give 1. A zero work-hours value goes through GetGoodValue.
            get { return IsManOrEquipmentCountContributor ? GetGoodValue(PayHours / WorkHours) : 1; }
        }

		//---------------------------------------------------------------------
		public override double ActualWorkHours
		{
			get
			{
				return base.ActualWorkHours;
			}
			set
			{
				using (new BatchHelper(mJob, mFactory))
				{
					if (SetColumnValueDirect("ActualWorkHours", value))
					{
						// Dependents recalculate from owner hours, so they are notified before pay
						// hours and costs change.
						foreach (Employment employment in DependentEmployments)
						{
							employment.OnOwnerEmploymentActualHoursChanged();
						}

						if (SetColumnValueDirect("ActualPayHours", ActualWorkHours * PayHoursRatio))
						{
							SetCostsDirty();
						}

						if (mResource != null)
						{
							// this apparently only affects the preview/allocations, but we'll update here for consistency.
							UpdateResourceUtilizationCount();
						}

						// force recalculation of hours wherever employment's quantity is saved as a percent of quantity
						// is saved as a factor (ratio) of quantity
						SavedQuantityRatio = ZeroQuantityObject;
					}
				}
			}
		}

		//---------------------------------------------------------------------
		public override double ActualPayHours
		{
			get
			{
				return base.ActualPayHours;
			}
			set
			{
				if (SetColumnValueDirect("ActualPayHours", value))
				{
					// Work hours are backed out of pay hours: 50 pay hours at ratio 1.25 gives 40.
					if (SetColumnValueDirect("ActualWorkHours", ActualPayHours / PayHoursRatio))
					{
						if (mResource != null)
						{
							UpdateResourceUtilizationCount();
						}
					}
					SetCostsDirty();
				}
			}
		}

		//-------------------------------------------------------------------
		public override Guid UnitOfMeasureUID
		{
			get { return base.UnitOfMeasureUID; }
			set
			{
				using (new BatchHelper(mJob, mFactory))
				{
					// force update if UM Is Hourity differs from resource to mock reasonable behavior when we mock back and forth
					bool force = (mResource != null && (
										mResource.UnitOfMeasureUID != UnitOfMeasureUID ||
										mResource?.UnitOfMeasure?.IsHour != mIsHourly));

					if (SetColumnValueDirect("UnitOfMeasureUID", ConvertGuid(value)) || force)
					{
						Guid originalCostDriverUID = CostDriverUID;
						// CalcIsHourly refreshes mIsHourly from the resource; a lump-sum unit then
						// needs the fixed cost driver.
						if (!CalcIsHourly())
						{
							// if we are changing to a non-hourly resource, we should make sure we set it back to 
							// a default duration (normally fixed)
							if (UnitOfMeasure != null && UnitOfMeasure.IsLumpSum)
							{
								CostDriver = CostDriverFactory.GetFactory().GetFixedCostDriver(mJob);
							}
						}

						if (Parent is AssemblyEmployment && CostDriver != null && originalCostDriverUID == CostDriver.UID)
						{
							// must do this so that the parent IsDelta check isn't affected
							// for the same logic concerns as below.
							((AssemblyEmployment)Parent).UpdateIsDelta();                      
						}

						// wait until we have finished fixing this up to DoUpdateIsDelta, because it'll
						// mistake us for being different for no reason in the case we switch hourly/nonhourly
						// and the costdriver really doesn't change after the swap
						SetCostsDirty();
					}
				}
			}
		}

		//------------------------------------------------
		public override double TotalCost
		{
			get { return GetColumnDouble("TotalCost"); }
			set
			{
				// this must make it back to the DBEs so that we can reconcile successfully,
				// which allows saving the manual cost changes in a Detailed Bid.
				if (SetColumnValueDirect("TotalCost", value) && (mResource != null && mResource.IsAwarded) || CostItem != null && CostItem.IsAwarded)
				{
					SetDBECostsDirty();
				}
			}
		}

		//------------------------------------------------
		/// <summary>
		/// The WorkersCompOverrideUID (even indirectly) is Friend to hide that we
		/// derive it from the CostItem.
		/// </summary>
		/// <value>The workers comp override UID.</value>
		[DatabaseColumn("WorkersCompOverrideUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12.5f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.WorkersCompOverrideFactory")]
		public override Guid WorkersCompOverrideUID
		{
			get
			{
				// Worker's comp applies only to labour without a cost override; the override comes
				// from the cost item.
				if (!mOverridesResourceCost && IsManCountContributor && CostItem != null)
				{
					return CostItem.WorkersCompOverrideUID;
				}
	
				return Guid.Empty;
			}
		}

		//------------------------------------------------
		/// <summary>
		/// The GeographicArea UID is Friend to hide that we
		/// derive it from the Resource.
		/// </summary>
		/// <value>The geographic area UID.</value>
		[DatabaseColumn("GeographicAreaUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12.51f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.GeographicAreaFactory")]
		public override Guid GeographicAreaUID
		{
			get
			{
				if (Resource != null)
				{
					return Resource.GeographicAreaUID;
				}

				return Guid.Empty;
			}
		}

		//------------------------------------------------
		/// <summary>
		/// The ResourceTypeString is Friend to hide that we derive it
		/// from the resource employment.
		/// </summary>
		/// <value>The employment's resource's resource type string.</value>
		[DatabaseColumn("ResourceTypeString", SqlDbType.NVarChar, 50, HumanReadableIndex = 2, IsDatabaseColumn = false)]
		public override string ResourceTypeString
		{
			get
			{
				if (Resource != null)
				{
					return Resource.ResourceTypeString;
				}

				return string.Empty;
			}
        }

        //------------------------------------------------
		/// <summary>
		/// The WageZonUID is Friend to hide that we derive it from the
		/// resource employment.
		/// </summary>
		[DatabaseColumn("WageZoneUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12.514f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.WageZoneFactory")]
		public override Guid WageZoneUID
		{
			get
			{
				if (Resource != null)
				{
					return Resource.WageZoneUID;
				}

				return Guid.Empty;
			}
		}

		//------------------------------------------------
		/// <summary>
		/// The OrganizationalCategoryUID is Friend to hide that we derive it from the
		/// resource employment.
		/// </summary>
		[DatabaseColumn("OrganizationalCategoryUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12.512f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.OrganizationalCategoryFactory")]
		public override Guid OrganizationalCategoryUID
		{
			get
			{
				if (Resource != null)
				{
					return Resource.OrganizationalCategoryUID;
				}

				return Guid.Empty;
			}
		}

		//------------------------------------------------
		/// <summary>
		/// The ResourceFileUID is Friend to hide that we derive it from the resource employment.
		/// </summary>
		[DatabaseColumn("ResourceFileUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12.516f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.ResourceFileFactory")]
		public override Guid ResourceFileUID
		{
			get
			{
				if (Resource != null)
				{
					return Resource.ResourceFileUID;
				}

				return Guid.Empty;
			}
		}

		//------------------------------------------------
		/// <summary>
		/// The ResourceAccountUID is Friend to hide that we derive it from the resource.
		/// </summary>
		[DatabaseColumn("ResourceAccountUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory")]
		public override Guid ResourceAccountUID
		{
			// set to ResourceAccountUID instead of AccountUID, so creating a new system code does not set employments
			// to the previous default system code via resource employment accountuid issue in AccountingPostProcessor
			get
			{
				if (Resource != null)
				{
					return Resource.AccountUID;
				}
				else
				{
					return Guid.Empty;
				}
			}
		}

        //------------------------------------------------
		/// <summary>
		/// The WorkersCompRate is Friend to hide that we derive it from the 
		/// WorkersCompOverride and the GeographicArea.
		/// </summary>
		/// <value>The workers comp rate.</value>
		[DatabaseColumn("WorkersCompRate", SqlDbType.Float, 8, HumanReadableIndex = 12.52f, IsDatabaseColumn = false, IsReadOnly = true)]
		public override double WorkersCompRate
		{
			get
			{
				double rate = 0.0;
				if (WorkersCompOverrideUID != Guid.Empty)
				{
					WorkersCompOverride wco = WorkersCompOverrideFactory.GetFactory().GetWorkersCompOverride(mJob, WorkersCompOverrideUID);
					if (wco != null)
					{
						rate = wco.GetRate(GeographicAreaUID);
					}
				}

				return rate;
			}
		}

		//-------------------------------------------------------------------
		// Makes the client aware that there are dependencies in this resource employment.
		protected internal override void RefreshWorkersCompValues ()
		{
			if (mJob.IsJobReady)
			{
				using (new BatchHelper(mJob, mFactory))
				{
					OnBusinessObjectUpdated("WorkersCompOverrideUID", Guid.Empty, WorkersCompOverrideUID, true);
					OnBusinessObjectUpdated("GeographicAreaUID", Guid.Empty, GeographicAreaUID, true);
					OnBusinessObjectUpdated("WorkersCompRate", 0, WorkersCompRate, true);
				}
			}
		}

		//-------------------------------------------------------------------
		// Makes the client aware that there are dependencies in this resource employment.
		protected internal override void RefreshWastePercentValues ()
		{
			if (mJob.IsJobReady)
			{
				using (new BatchHelper(mJob, mFactory))
				{
					OnBusinessObjectUpdated("WastePercent", 0, mResource.WastePercent, true);
				}
			}
		}

		//-------------------------------------------------------------------
		// Makes the client aware that there are dependencies in this resource employment.
		protected internal override void RefreshProductivityFactorValues()
		{
			if (mJob.IsJobReady)
			{
				using (new BatchHelper(mJob, mFactory))
				{
					OnBusinessObjectUpdated("ProductivityFactor", 0, mResource.ProductivityFactor, true);
				}
			}
		}

        //------------------------------------------------
		/// <summary>
		/// Determine whether we use the calculated worker's compensation.
		/// </summary>
		[DatabaseColumn("UsesWorkersCompRate", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)] // IsReadOnly was false. This should be a derived field.
		public override bool UsesWorkersCompRate
		{
			get 
			{
				return 
					mOverridesResourceCost == false && 
					IsManCountContributor == true && 
					mResource.IsAwarded == false &&
					WorkersCompOverrideUID != Guid.Empty &&
					GeographicAreaUID != Guid.Empty &&
					WorkersCompOverrideFactory.GetFactory().GetWorkersCompOverride(mJob, WorkersCompOverrideUID) != null; 
			}
		}

		/// <summary>
		/// Indicates whether cost item has custom employments
		/// </summary>
		[DatabaseColumn("HasCustomCost", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public override bool HasCustomCost
		{
			get 
			{ 
				return mOverridesResourceCost; 
			}
		}

		//-------------------------------------------------------------------
		[DatabaseColumn("ResourceIsAwarded", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public override bool ResourceIsAwarded
		{
			get 
			{ 
				return (Resource != null) ? Resource.IsAwarded : false;
			}
		}

		//-------------------------------------------------------------------
		// Returns the quantity whose units are the resources's
		// modular quantity or duration
		//
		protected internal override Quantity GetEmployedQuantity(bool usePayHours)
		{
			Quantity employedQuantity = null;

			if (IsHourly)
			{
				// Don't multiply by quantity, because quantity only applies to resources when we have qty prod rate.
				employedQuantity = new Quantity(this, usePayHours ? ActualPayHours : ActualWorkHours, ViewDependentValueType.Stored);
			}
			else if (CostDriver.IsDuration)
			{
				// mQuantity.Value is the number of units; Item.Hours is the number of duration unit (e.g. days)
				employedQuantity = Quantity * CostItem.Hours * CostItem.ManHourFactorComposite * ProductivityFactor;
			}
			else
			{
				// we want this to be consistent for months, weeks
				employedQuantity = Quantity;
			}

			// By employing a resource, if it has UseZeroQuantityInCostItem
			// we could multiply our employed quantity times this field, but
			// for the moment we don't
			return employedQuantity;
		}
		#endregion		// Column Wrappers

		#region CostDriverUID
		//---------------------------------------------------------------------
		[DatabaseColumn("CostDriverUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 13, FactoryName = "TalvoNix.ResourceServices.CostDriverFactory", EnablingProperty = "IsCostDriverUIDEnabled", IsNullAllowed = false)]
		public override Guid CostDriverUID
		{
			get { return base.CostDriverUID; }
			set
			{
				using (new BatchHelper(mJob, mFactory))
				{
					// require forcing of delta replacment, because sometimes only the PGF column's 
					// setter gets called, like with JE Clone with Overwrite.
					if (SetColumnValueDirect("CostDriverUID", ConvertGuid(value)))
					{
						// we have to save this and pass it, because IsHourly may change before we are finished
						CostDriver originalCostDriver = CostDriver;

						HandleManEquipmentCounts(true, false);
						// The default, non-lump sum quantity is called 1 for hourly
						// items. CostDriver cannot be null
						if (IsHourly && (originalCostDriver != null) && originalCostDriver.IsQuantity && (Quantity.StoredValue == 0))
						{
							Quantity = (Quantity)CreateViewDependentValue("Quantity", 1, ViewDependentValueType.Display);
						}
						SetActualWorkHours();

						if (Parent is AssemblyEmployment)
						{
							// must do this here not in of IsDelta get
							((AssemblyEmployment)Parent).UpdateIsDelta();
						}
						// wait until we have finished fixing this up to DoUpdateIsDelta, because it'll
						// mistake us for being different for no reason in the case we switch hourly/nonhourly
						// and the costdriver really doesn't change after the swap
						UpdateIsDelta();
						SetCostsDirty();
					}
				}
			}
		}
		#endregion		// CostDriverUID

        #region Fuel Costs and Revenue

		//---------------------------------------------------------------------
		protected internal override void UpdateFuelAccountFields()
		{
			Guid fuelCostUID = Guid.Empty;
			Guid fuelAccountUID = Guid.Empty;
			string fuelAccountDescription = null;

			if (Resource != null && Resource.FuelCost != null)
			{
				fuelCostUID = Resource.FuelCostUID;
				fuelAccountUID = Resource.FuelAccountUID;
				fuelAccountDescription = Resource.FuelAccountDescription;
			}

			FuelCostUID = fuelCostUID;
			FuelAccountUID = fuelAccountUID;
			FuelAccountDescription = fuelAccountDescription;
		}

		/// <summary>
		/// FuelCostUID is not serialized, and is updated by Resource Employment when a master resource is assigned, and sent to EmploymentCosts
		/// Will hold the UID of the applicable fuel cost for the resource, if one exists  (no DB column)
		/// Updated when resource changes
		/// </summary>
		[DatabaseColumn("FuelCostUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 14.1f, FactoryName = "TalvoNix.ResourceServices.FuelCostFactory")]
		public override Guid FuelCostUID
		{
			// don't use mFuelCost here because we don't want to create an fuel cost employment object just to get this
			get { return GetColumnGuid("FuelCostUID"); }
			set { SetColumnValueDirect("FuelCostUID", value); }
		}

		[DatabaseColumn("FuelAccountUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 14.2f, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", PickRegisterImageName = "FoundationSetupData.svg", IsPickSettingColumnValue = true)]
		public override Guid FuelAccountUID
		{
			get { return GetColumnGuid("FuelAccountUID"); }
			set
			{
				Guid oldFuelAccountUID = FuelAccountUID;

				if (SetColumnValueDirect("FuelAccountUID", ConvertGuid(value)))
				{
					Guid newFuelAccountUID = FuelAccountUID;

					if (oldFuelAccountUID != Guid.Empty)
					{
						AccountFactory.GetFactory().GetAccount(mJob, oldFuelAccountUID).OnUtilizationUpdated(true, true);
					}

					if (newFuelAccountUID != Guid.Empty)
					{
						AccountFactory.GetFactory().GetAccount(mJob, newFuelAccountUID).OnUtilizationUpdated(true, true);
					}
				}
			}
		}
		[DatabaseColumn("FuelAccountDescription", SqlDbType.NVarChar, 300, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 14.3f)]
		public override string FuelAccountDescription
		{
			get { return GetColumnString("FuelAccountDescription"); }
			set { SetColumnValueDirect("FuelAccountDescription", value); }
		}

		[DatabaseColumn("FuelTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 14.4f, DecimalPrecision = DecimalPrecision.None, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("FuelTotalCost", ViewDependency.Currency)]
		public override double FuelTotalCost
		{
			get { return GetColumnDouble("FuelTotalCost"); }
			set { SetColumnValueDirect("FuelTotalCost", value); }
		}

        public override bool HasFuelCost
        {
            get { return Resource is IEquipmentResource; }
        }
		
		internal int[] FuelCategories
		{
			get 
			{ 
				if (mFuelCategories == null)
				{
					List<int> locals = new List<int>();
					
					// fixed and discount take care of themselves because Resource.DefaultFuel always returns an equipment resource, so we need only consider fuel
					// From Fuel and upward
					var fuelCategory = CostCategoryManager.GetCostCategory(Resource.CostDataFuelFieldName);
					while (fuelCategory != null)
					{
						locals.Add(fuelCategory.Index);
						fuelCategory = fuelCategory.Parent;
					}
					
					// Ancestors of the fuel category, ascending, so GetEmployedFuelCost can binary
					// search.
					mFuelCategories = locals.OrderBy(i => i).ToArray();
				}
				
				return mFuelCategories;
			}
		}
		
		public override double GetEmployedFuelCost(int categoryIndex)
		{
			// fixed and discount take care of themselves because Resource.DefaultFuel always returns an equipment resource
			if (HasFuelCost && Array.BinarySearch<int>(FuelCategories, categoryIndex) >= 0)
			{
				// The last entry in this ascending list is the highest index, which is the cost
				// reported for every category on the fuel path.
				return GetEmployedCost(FuelCategories.Last());
			}
			else
			{
				return 0;
			}
		}

		public override double[] GetEmployedFuelCosts()
		{
			// Fixed size; every index in FuelCategories must fit within it.
			double[] returnArray = new double[103];
			
			if (HasFuelCost)
			{
				// Uses the stored FuelTotalCost, which is refreshed only by GetCostContribution.
				double employedCost = FuelTotalCost;
				
				foreach (int i in FuelCategories)
				{
					returnArray[i] = employedCost;
				}
			}
			
			return returnArray;
		}

        
		public override Quantity GetEmployedFuelQuantity()
		{	   
			// Fuel quantity is the resource's consumption rate times actual work hours, e.g. 5 per
			// hour * 40 h = 200. Zero when the resource has no fuel cost.
			return (Resource?.FuelCost == null) ? Quantity.Zero : (Resource.FuelConsumption * ActualWorkHours);
		}

		#endregion // Fuel Costs and Revenue
		#region Calculated Columns
		//-------------------------------------------------------------------
		public override bool IsManCountContributor
		{
			get
			{
				return (mResource is LaborResource);
			}
		}

		//-------------------------------------------------------------------
		public override bool IsEquipmentCountContributor
		{
			get
			{
				return (mResource is EquipmentResource
					 || mResource is RentedEquipmentResource);
			}
		}

		//-------------------------------------------------------------------
		private bool CalcIsHourly()
		{
			// Hourly is taken from the resource's unit; with no resource or unit it is false.
			mIsHourly = (mResource != null && mResource.UnitOfMeasure != null) ? mResource.UnitOfMeasure.IsHour : false;
			return mIsHourly;
		}

		//-------------------------------------------------------------------
		[DatabaseColumn("IsHourly", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public override bool IsHourly
		{
			get
			{
				// Lazy init: reading IsHourly before initialization loads the resource and
				// computes the flag.
				if (!mIsInitialized)
				{
					Init();
				}
				return mIsHourly;
			}
		}
		//-------------------------------------------------------------------
		// synchronized with the client, puts up the red arrow
		public override void UpdateResourceUtilizationCount()
		{
			UpdateResourceUtilizationCount(mResource);
		}
		//-------------------------------------------------------------------
		private void UpdateResourceUtilizationCount(Resource resource)
		{
			EmploymentFactory.GetFactory().UpdateTotalEmploymentQuantity(mJob, resource);
		}
		//-------------------------------------------------------------------
		private void HandleManEquipmentCounts(bool updateProduction, bool updateDisplayedCounts)
		{
			if (IsManCountContributor)
			{
				CostItem.HandleManCountChanged(updateProduction);
				if (updateDisplayedCounts)
				{
					CostItem.UpdateDisplayedManAndEquipmentCount();
				}
			}
			else if (IsEquipmentCountContributor)
			{
				CostItem.HandleEquipmentCountChanged(updateProduction);
				if (updateDisplayedCounts)
				{
					CostItem.UpdateDisplayedManAndEquipmentCount();
				}
			}
		}

		//-------------------------------------------------------------
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			bool result = base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);

			if (result)
			{
				if (columnName == "ResourceAssemblyUID")
				{
					try
					{
						// Changing the assembly link is only allowed when the employment could be
						// deleted.
						VerifyCanBeDeleted();
					}
					catch (BusinessObjectDeleteException bode)
					{
						if (!BusinessObjectFactory.IsBusinessObjectThread && UIHelper.IsUserInteractionAllowed)
						{
							ErrorHandler.Instance.ShowError(UIContent.Attention,
																			bode.Message,
																			bode.DetailedMessage);
						}
						result = false;
					}
				}
				else if (columnName == "ResourceUID")
				{
					Guid newResourceUID = (Guid)proposedValue;
					Guid oldResourceUID = ResourceUID;

					// Confirmation is only needed when replacing one resource with another; first
					// set and clear go through without it.
					if (oldResourceUID != Guid.Empty && newResourceUID != Guid.Empty && oldResourceUID != newResourceUID)
					{
						Resource oldResource = Resource;
						Resource newResource = ResourceFactory.GetFactory().GetResource(mJob, newResourceUID);

						if (oldResource != null && newResource != null)
						{
							if (!CostItem.VerifyEmployability(BusinessObjectFactory.IsBusinessObjectThread, newResource))
							{
								result = false;
							}
							else if (!BusinessObjectFactory.IsBusinessObjectThread && !(CostItem is UtilizationDependentCostItemBase))
							{
								using (EmployedResourceReplacementForm form = new EmployedResourceReplacementForm(oldResource.Code, newResource.Code))
								{
									string responseCode = form.Name;
									bool[] resArr = UserPreferences.GetUserResponse(responseCode);

									bool active = true;
									// The dialog appears unless a stored "never ask again" answer
									// exists.
									if (resArr == null || resArr.Length == 0 || (resArr.Length != 0 && !resArr[0]))
									{
										form.NeverAskAgain = false;
										if (form.ShowDialog() == DialogResult.Cancel)
										{
											result = false;
											active = false;
										}
										else
										{
											UserPreferences.SaveUserResponse(responseCode, form.NeverAskAgain);
										}
									}

									// The keep-setup choice is saved for SetResourceUID to read
									// through KeepSetupWhenReplacingResourceCode.
									if (active)
									{
										UserPreferences.SaveUserResponse(KeepSetupWhenReplacingResourceCode, form.KeepExistingSetup);
									}
								}
							}
						}
					}
				}

				if (columnName == "ProductivityFactor")
				{
					// Productivity multiplies hours, so zero or negative values are rejected.
					if ((double)proposedValue <= 0)
					{
						validationResult.AddError(columnName, GetHumanReadableName(columnName), UIContent.ValidateNumericValueMustBePositive);
						result = false;
					}
				}
			}

			return result;
		}

		//-------------------------------------------------------------------
		public override string ToString()
		{
			if (mResource == null)
			{
				return base.ToString();
			}

			return string.Format("{0} '{1}' on {2}", UIContent.ReadableNameResource, mResource?.Code, CostItem);
		}


		public IEnumerable<Employment> DependentEmployments
		{
			get { return mFactory.GetBusinessObjects(mJob, "OwnerEmploymentUID", UID).OfType<Employment>(); }
		}

		//-------------------------------------------------------------------
		public override bool IsDependentEmployment
		{
			get
			{
				AssemblyEmployment ae = Parent as AssemblyEmployment;
				return (ae != null) ? ae.IsDependentEmployment : false;
			}
		}

		//-------------------------------------------------------------------
		protected virtual UnitQuantity RecategorizeCost(int scale, int categoryIndex, UnitQuantity cost)
		{
			return cost;
		}

		//-------------------------------------------------------------------
		protected virtual double[] RecategorizeCosts(double[] costs)
		{
			return costs;
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Some resource employments may not be able to have workers comp.
		/// </summary>
		protected virtual bool CanHaveWorkerComp 
		{
			get { return true; }
		}

		//-------------------------------------------------------------------
		public override void OnSubjectUtilizationChanged(bool force)
		{
			if (CostItem is UtilizationDependentCostItemBase)
			{
				AssemblyEmployment ae = Parent as AssemblyEmployment;
				if (ae != null)
				{
					ae.OnSubjectUtilizationChanged(force);
				}
				else
				{
					// if hourly, ActualWorkHours = SubjectUtilization * AddOnQuantity * Quantity
					// if non-hourly, Quantity = SubjectUtilization * AddOnQuantity

					if (IsHourly)
					{
						if (force)
						{
							// Force zeroes first so the next write always counts as a change and
							// fires updates even when the value is the same.
							ActualWorkHours = 0;
						}
						// Hourly add-ons: 100 utilization * 0.1 add-on * 2 quantity = 20 hours.
						ActualWorkHours = SubjectUtilization.Value * AddOnQuantity * Quantity.Value;
					}
					else
					{
						if (force)
						{
							Quantity = ZeroQuantityObject;
						}
						Quantity = SubjectUtilization * AddOnQuantity;
					}
				}
			}
		}

		//-------------------------------------------------------------------
		public void OnSubjectUtilizationChanged(double value, bool force)
		{
			if ((CostItem is UtilizationDependentCostItemBase) && Parent is AssemblyEmployment)
			{
				// Zero utilization clears hours or quantity, whatever force says.
				if (BusinessObject.IsZero(value))
				{
					if (IsHourly)
					{
						ActualWorkHours = 0;
					}
					else
					{
						Quantity = ZeroQuantityObject;
					}
				}
				else
				{
					if (IsHourly)
					{
						if (force)
						{
							ActualWorkHours = 0;
						}
						ActualWorkHours = value;
					}
					else
					{
						if (force)
						{
							Quantity = ZeroQuantityObject;
						}
						Quantity = new Quantity(this, value, ViewDependentValueType.Display);
					}
				}
			}
		}

		//---------------------------------------------------------------------
		private void ResetQuantity()
		{
			ResetQuantity(CostItem);
		}

		//---------------------------------------------------------------------
		private void ResetQuantity(CostItem costItem)
		{
			if (costItem is UtilizationDependentCostItemBase)
			{
				// Utilization-driven items have no waste; hourly ones use quantity 1, others start
				// at 0, then the utilization fills in the result.
				WastePercent = 0.0;
				if (IsHourly)
				{
					Quantity = (Quantity)CreateViewDependentValue("Quantity", 1, ViewDependentValueType.Display);
				}
				else
				{
					Quantity = ZeroQuantityObject;
				}

				((UtilizationDependentCostItemBase)costItem).UpdateEmploymentSubjectUtilization(this);
				OnSubjectUtilizationChanged(true);
			}
			else if (mResource != null)
			{
				WastePercent = mResource.WastePercent;
				// Quantity - introduce new control in Quantity Clone to set default ViewDependentValueType
				QuantityLessWaste = (Quantity)mResource.DefaultQuantity.Clone(this, true);
			}
			else
			{
				WastePercent = 0;
				Quantity = ZeroQuantityObject;
			}
		}
		
		//------------------------------------------------
		protected virtual CostDriver GetDefaultCostDriver()
		{
			// If the Cost Item is utilization dependent, use the fixed cost driver.
			if (CostItem is UtilizationDependentCostItemBase)
			{
				// Utilization-dependent cost items always use the fixed driver.
				return CostDriverFactory.GetFactory().GetFixedCostDriver(mJob);
			}

			// Without a resource the quantity driver is the default.
			return (mResource != null) ? mResource.CostDriver : CostDriverFactory.GetFactory().GetQuantityCostDriver(mJob);
		}

		//------------------------------------------------
		protected virtual bool IsWorkHoursDelta(CostItem costItem)
		{
			if (costItem == null)
			{
				return true;
			}
			
			return !BusinessObject.IsZero(GetDefaultWorkHours(costItem) - WorkHours);
		}

		//------------------------------------------------
		protected virtual bool IsPayHoursDelta(CostItem costItem)
		{
			if (costItem == null)
			{
				return true;
			}

			return !BusinessObject.IsZero(GetDefaultPayHours(costItem) - PayHours);
		}
		
		//------------------------------------------------
		protected virtual bool IsScale1CompositeDelta(CostItem costItem)
		{
			if (costItem == null)
			{
				return true;
			}
			bool delta = false;
			// Single-scale resources never have a scale change.
			if(NumberOfScales > 1)
				delta = !BusinessObject.IsZero(GetDefaultScale1Composite(costItem) - Scale1Composite);
			return delta;
		}

		//------------------------------------------------
		protected virtual bool IsScale2CompositeDelta(CostItem costItem)
		{
			if (costItem == null)
			{
				return true;
			}
			bool delta = false;
			if(NumberOfScales > 1)
				delta = !BusinessObject.IsZero(GetDefaultScale2Composite(costItem) - Scale2Composite);
			return delta;
		}

		//------------------------------------------------
		protected virtual bool IsScale3CompositeDelta(CostItem costItem)
		{
			if (costItem == null)
			{
				return true;
			}
			bool delta = false;
			if (NumberOfScales > 1)
			{
				delta = !BusinessObject.IsZero(GetDefaultScale3Composite(costItem) - Scale3Composite);
			}	
			return delta; 
		}
		
		//------------------------------------------------	
		public override double[] GetDisplayedUnitCosts(int scale)
		{
			double[] displayedUnitCosts = null;
			
			// Without an override, the resource's displayed costs are used, with worker's comp and
			// its ancestor categories replaced.
			if (!mOverridesResourceCost)
			{
				double newWorkerComp = GetWorkerCompAmount();
				double[] unitCosts = null;

				displayedUnitCosts = mResource.GetDisplayedUnitCosts(scale);
				
				for (int i = 0; i < displayedUnitCosts.Length; i++)
				{
					if (!Double.IsNaN(newWorkerComp))
					{
						if (i == WorkerCompensationCategoryIndex)
						{
							displayedUnitCosts[i] = GetDisplayedUnitCostValue(newWorkerComp);
						}
						else if (IsWorkerCompDependentCostCategory(i))
						{
							// The re-summarized stored costs are built once and reused for every
							// ancestor category.
							if (unitCosts == null)
							{
								// special-case: need to recalculate the summarized costs and return the appropriate value
								// find current unit cost of employment for all categories
								unitCosts = mResource.GetStoredUnitCostValues(scale, false);
								// overwrite the worker's compensation value with proposed new value
								unitCosts[WorkerCompensationCategoryIndex] = newWorkerComp;
								// recalculate the summarized values (synthesize the child categories)
								// we must clone the array values because a side-effect of Summarize is to set the
								// children to the summary values
								CostCategoryManager.Summarize((double[])unitCosts.Clone(), unitCosts);
							}
							// return the value we want
							displayedUnitCosts[i] = GetDisplayedUnitCostValue(unitCosts[i]);
						}
					}
				}
			}	
			else if (mEmploymentCosts != null && scale < mEmploymentCosts.Count + 1)
			{
				displayedUnitCosts = ((EmploymentCost)mEmploymentCosts[scale - 1]).GetDisplayedUnitCosts(scale);
			}
			else
			{
				displayedUnitCosts = CostCategoryManager.CreateCostsArray();
			}
			
			return displayedUnitCosts;
		}
		//------------------------------------------------	
		public void SetDisplayedBillingInfo(int scale, BillingInfoDrivers driver, object columnValue)
		{
			// this is necessary because we only want to convert the UnitQuantities BillingRate and BillingRateMarkup
			if ((driver == BillingInfoDrivers.Rate) || (driver == BillingInfoDrivers.MarkupAmount))
			{
				// get stored UM value
				columnValue = new UnitQuantity(this, GetStoredUnitCostValue((double)columnValue), ViewDependentValueType.Stored);
			}
			
			SetBillingInfo(scale, driver, columnValue);
		}
		//------------------------------------------------	
		public void SetBillingInfo(int scale, BillingInfoDrivers driver, object columnValue)
		{
			// Billing changes force override mode, which creates cost rows first.
			OverridesResourceCost = true;
			if (scale < mEmploymentCosts.Count + 1)
			{
				((EmploymentCost)mEmploymentCosts[scale - 1]).SetBillingInfo(driver, columnValue);
			}
			SetCostsDirty();
		}
		//------------------------------------------------	
		public BillingInfoDrivers GetBillingInfoDriver(int scale)
		{
			// Without an override the resource's per-scale column is read; with one, the
			// employment's row.
			if (!mOverridesResourceCost && mResource != null)
			{
				return (BillingInfoDrivers)mResource.GetColumnInt("BillingInfoDriver" + scale);
			}
			else if (scale < mEmploymentCosts.Count + 1)
			{
				return (BillingInfoDrivers)((EmploymentCost)mEmploymentCosts[scale - 1]).BillingInfoDriver;
			}
			// With no matching row the driver falls back to employee-based.
			return BillingInfoDrivers.EmployeeBased;
		}
		//------------------------------------------------	
		public UnitQuantity GetBillingRate(int scale)
		{
			if (!mOverridesResourceCost && mResource != null)
			{
				return mResource.GetColumnUnitQuantity("BillingRate" + scale);
			}
			else if (mEmploymentCosts != null && scale < mEmploymentCosts.Count + 1)
			{
				return ((EmploymentCost)mEmploymentCosts[scale - 1]).BillingRate;
			}
			
			return ZeroUnitQuantityObject;
		}
		//------------------------------------------------	
		public UnitQuantity GetBillingRateMarkup(int scale)
		{
			if (!mOverridesResourceCost && mResource != null)
			{
				return mResource.GetColumnUnitQuantity("BillingRateMarkup" + scale);
			}
			else if (mEmploymentCosts != null && scale < mEmploymentCosts.Count + 1)
			{
				return ((EmploymentCost)mEmploymentCosts[scale - 1]).BillingRateMarkup;
			}
			
			return ZeroUnitQuantityObject;
		}
		//------------------------------------------------	
		public double GetBillingRateMarkupPercent(int scale)
		{
			if (!mOverridesResourceCost && mResource != null)
			{
				return mResource.GetColumnDouble("BillingRateMarkupPercent" + scale);
			}
			else if (mEmploymentCosts != null && scale < mEmploymentCosts.Count + 1)
			{
				return ((EmploymentCost)mEmploymentCosts[scale - 1]).BillingRateMarkupPercent;
			}
			
			return 0;
		}
		#endregion // Get/Set Methods
	}
}
