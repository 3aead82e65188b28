#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

#endregion // Using Directives

namespace TalvoNix.CostItemServices 
{
	/// <summary>
	/// BusinessObjectFactory for instances of the TaxAddOn class.
	/// </summary>
	/// <seealso cref="TalvoNix.CostItemServices.TaxAddOnFactory"/>
	/// <seealso cref="TalvoNix.CostItemServices.TaxAddOn"/>
	public class TaxAddOnFactory : BusinessObjectFactory
	{
		#region Overrides

		/// <summary>
		/// Provide hook for using the visibility of the BusinessObjectControl provided actions.
		/// </summary>
		/// <param name="action">Action in question.</param>
		/// <param name="isDetail">True indicates the action is currently being evaluated for the detail grid.</param>
		/// <param name="chosenInterface">Interface the action is being evaluated for.</param>
		/// <param name="isVisible">Initial and therefore current visibility of the current action.</param>
		protected override void VerifyIsActionVisible(SecurityServices.Action action, bool isDetail,
			InterfaceFlags chosenInterface, ref bool isVisible)
		{
			// Opening, creating and cutting are hidden. Add-ons are created in the grid, where the
			// Rate checks in PreCreateBusinessObjects apply.
			if (action.Identifier == "EditOpen" || action.Identifier == "EditNew" ||
				action.Identifier == "EditCut")
			{
				isVisible = false;
			}
		}

		/// <summary>
		/// Returns null as there is no default new tax add on.
		/// </summary>
		/// <param name="job">Job to create the business object on</param>
		/// <returns>Newly created business object.</returns>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// There is no default add-on. Creation needs a cost item and a description.
			return null;
		}
		#endregion // Overrides

		#region Constructors

		private TaxAddOnFactory()
		{
		}

		#endregion // Constructors
		
		#region Static Public Methods

		public static void Initialize()
		{
			// Must run before the factory is used; it registers the prototype and the "TaxAddOns"
			// table.
			mInstance.Init(new TaxAddOn(), "TaxAddOns");
		}

		public static TaxAddOnFactory GetFactory()
		{
			return mInstance;
		}

		#endregion // Static Public Methods

		#region Public Methods

		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(CostItem costItem, string description)
			{
				// The lookup key is the pair of cost item and description. costItem must not be
				// null.
				mColumnValues["CostItemUID"] = costItem.UID;
				mColumnValues["Description"] = description;
			}
		}

		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			public CreateCommand(Job job, CostItem costItem, string description)
			{
				mJob = job;
				mDescription = description;
				mCostItem = costItem;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new TaxAddOn(mJob, mCostItem, mDescription, (TaxAddOnFactory)factory);
			}

			public override bool IsAlwaysCreateNew
			{
				// A new add-on is always created even when the GetCommand would match one, so
				// several add-ons may share a description on one cost item.
				get { return true; }
			}

			private Job mJob;
			private CostItem mCostItem;
			private string mDescription;
		}

		public TaxAddOn CreateTaxAddOn(Job job, CostItem costItem, string description)
		{
			return (TaxAddOn) CreateBusinessObject(job, new CreateCommand(job, costItem, description),
				new GetCommand(costItem, description));
		}

		public TaxAddOn GetTaxAddOn(Job job, CostItem costItem, string description)
		{
			return (TaxAddOn) GetBusinessObject(job, new GetCommand(costItem, description));
		}

		public TaxAddOn GetTaxAddOn(Job job, Guid UID)
		{
			return (TaxAddOn) GetBusinessObject(job, UID);
		}

		public ArrayList GetTaxAddOns(Job job, CostItem costItem)
		{
			return GetBusinessObjects(job, "CostItemUID", costItem.UID);
		}

		#endregion // Public Methods

		#region BusinessObject Factory

		/// <summary>
		/// Gets an indication whether instances handled by this factory have columns that include
		/// max rights security tracking fields.
		/// </summary>
		public override bool HasSecurityFields
		{
			get { return true; }
		}

		/// <summary>
		/// Create an instance of an existing business object of the class appropriate for this
		/// BusinessObjectFactory given an array of column values to populate the instance with.
		/// </summary>
		/// <param name="job">The job onwhich the business object exists.</param>
		/// <param name="columnValues">The column values to populate the object with.</param>
		/// <returns>The newly created business object with the properties set according to the columnValues.</returns>
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new TaxAddOn(job, columnValues, this);
		}

		/// <summary>
		/// Given an arraylist of UndeleteInfos, reconstitute the deleted business objects.
		/// </summary>
		/// <param name="undeleteInfos">Source of restoration data.</param>
		protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
		{
			// Assumes at least one entry and that all entries belong to the same job.
			Job job = ((UndeleteInfo)undeleteInfos[0]).Job;
			try
			{
				BeginBatchOperation(job);
				foreach (UndeleteInfo undeleteInfo in undeleteInfos)
				{
					object[] columnValues = undeleteInfo.ColumnValues;

					CostItem costItem = CostItemFactory.GetFactory().GetCostItem(job, 
						(Guid) columnValues[(int) mColumnValueIndices["CostItemUID"]]);

					// Restored add-ons are created again with new UIDs. OnBusinessObjectUidChanged
					// below maps the old UID to the new one so references can follow.
					TaxAddOn taxAddOn = CreateTaxAddOn(job, costItem,
						(string) columnValues[(int) mColumnValueIndices["Description"]]);
					taxAddOn.AccountUID = (Guid) columnValues
						[(int) mColumnValueIndices["AccountUID"]];					
					taxAddOn.LastChanged = (DateTime) columnValues
						[(int) mColumnValueIndices ["LastChanged"]];
					taxAddOn.LastChangedBy = (string) columnValues
						[(int) mColumnValueIndices  ["LastChangedBy"]];
					// Rate is set after AccountUID and the cost item are in place, because its
					// setter notifies the cost item.
					taxAddOn.Rate = (double) columnValues
						[(int) mColumnValueIndices ["Rate"]];
					taxAddOn.CreateInputControls(undeleteInfo.ProtectedColumnNames);
					
					OnBusinessObjectUidChanged(job, this, (Guid) 
						columnValues[mKeyColumnIndex], taxAddOn.UID);
				}
			}
			finally
			{
				EndBatchOperation(job);
			}
		}

		/// <summary>
		/// Uses the half-completed creation information to set some of the state of the new business objects.
		/// </summary>
		/// <param name="job">Job that the creation is taking place on.</param>
		/// <param name="defaultParents">ArrayList of parent business objects as determined by the non-dependent columns within the creationPlan.</param>
		/// <param name="columnName">Name of the column that triggered the creation event.</param>
		/// <param name="proposedValue">The particular setting that triggered the event. Note this is passed by reference, thus it can be modified to be acceptable or take care of other qualities.</param>
		/// <param name="aborted">Indicates whether creation was canceled.</param>
		/// <returns>A list of new business objects created.</returns>
		protected override List<BusinessObject> PreCreateBusinessObjects(Job job,
			ArrayList defaultParents, string columnName, ref object proposedValue,
			out bool aborted)
		{
			aborted = false;
			if (columnName == "Rate" && proposedValue is double)
			{
				double rate = (double) proposedValue;
				BusinessTaxCostItem costItem = null;
				if (defaultParents != null && defaultParents.Count > 0)
				{
					costItem = defaultParents[0] as BusinessTaxCostItem;
				}

				// The grid's new row starts at rate 0.0, so only the existing total is checked
				// against 90. The range check below is a guard for a different value being passed.
				ValidationResult validationResult = ValidateNewTotalRate(costItem, rate);
				// this should not happen since we're passing in 0.0 but just in case
				if (rate < -90 || rate > 90)
				{
					validationResult.AddError("Rate", GetColumnInfo("Rate").CleanCaption,
						UIContent.PricePercentAddOnRateRange);
				}

				if (validationResult.ContainsErrors)
				{
					aborted = true;
					ErrorHandler.Instance.ShowValidationError(validationResult);
				}

				// Returns null in both cases, so the base class makes no objects here. aborted
				// tells the caller whether to cancel.
				return null;
			}
			else
			{
				return base.PreCreateBusinessObjects(job, defaultParents, columnName, ref proposedValue, out aborted);
			}
		}

		/// <summary>
		/// Verifies whether these business objects can indeed be deleted.
		/// </summary>
		/// <param name="job">Job to verify this on.</param>
		/// <param name="businessObjects">Instances that will be permanently removed.</param>
		protected override void VerifyingCanBeDeleted(Job job, ArrayList businessObjects)
		{
			// Removed rates are summed per cost item so each owner is checked once. For example,
			// deleting a 10 and a 5 from one item checks its total with -15.
			Dictionary<BusinessTaxCostItem, double> rateDecreases
				= new Dictionary<BusinessTaxCostItem, double>();
			foreach (TaxAddOn taxAddOn in businessObjects)
			{
				BusinessTaxCostItem costItem = taxAddOn.CostItem;
				if (costItem != null)
				{
					double rateDecrease = 0.0;
					rateDecreases.TryGetValue(costItem, out rateDecrease);
					rateDecrease -= taxAddOn.Rate;
					rateDecreases[costItem] = rateDecrease;
				}
			}

			foreach (var kvp in rateDecreases)
			{
				ValidationResult validationResult = GetFactory().ValidateNewTotalRate(kvp.Key, kvp.Value);
				if (validationResult.ContainsErrors)
				{
					// The delete is refused when the total after removal would still be over 90.
					// This can only happen if the total was already over 90.
					throw new BusinessObjectDeleteException(validationResult.ErrorMessage);
				}
			}
			base.VerifyingCanBeDeleted(job, businessObjects);
		}
		internal ValidationResult ValidateNewTotalRate(BusinessTaxCostItem costItem,
			double rateChange)
		{
			ValidationResult validationResult = new ValidationResult();
			if (costItem != null)
			{
				// The cost item's current total plus the change must not exceed 90. A null cost
				// item always passes.
				double totalRate = costItem.TotalBusinessTaxRate + rateChange;
				if (90 < totalRate)
				{
					validationResult.AddError("Rate", GetColumnInfo("Rate").CleanCaption,
						UIContent.PricePercentAddOnRateTotal);
				}
			}

			return validationResult;
		}
		#endregion // BusinessObject Factory

		#region Insertable Recommendations

		/// <summary>
		/// Should start by returning whether the proposed action is allowed. Specialized business
		/// object factory implementations can enhance this method to indicate yes on additional ones.
		/// </summary>
		/// <param name="source">Potential insertion source business object.</param>
		/// <param name="dest">Potential destination business object.</param>
		/// <returns>Bitwise set of allowed actions.</returns>
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source,
			object dest)
		{
			InsertActionFlags allowed = 0;
			
			// Add-ons can only be copied within their own job.
			if (source is TaxAddOn && ((TaxAddOn) source).JobAttachedTo == job)
			{
				allowed = InsertActionFlags.Copy;
			}

			return allowed;
		}

		/// <summary>
		/// Called before InsertBusinessObjects allows final authorization
		/// of the insert request to occur. Return false to abort the insert.
		/// </summary>
		/// <param name="job">Job for which this insert is occuring on.</param>
		/// <param name="parentObjects">JobAttachedTos of the objects in objects.</param>
		/// <param name="objects">Actual instances of business objects to being inserted into.</param>
		/// <param name="action">Indicates whether to copy or cut from objects.</param>
		/// <param name="userResponses">Table of keys are business objects and values are DialogResults - null value signals no user response has yet been obtained.</param>
		/// <returns>Indication whether to procced with the insert operation.</returns>
		protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects,
			BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
		{
			foreach (object destParent in parentObjects)
			{
				TaxAddOn taxAddOnParent = destParent as TaxAddOn;
				BusinessTaxCostItem costItem = taxAddOnParent != null ? taxAddOnParent.CostItem : destParent as BusinessTaxCostItem;
				if (costItem != null)
				{
					// Each destination is checked on its own against all pasted rates together.
					// The first time the running total passes 90 the whole insert is refused.
					double existingTaxRate = costItem.TotalBusinessTaxRate;
					foreach (object obj in objects)
					{
						TaxAddOn taxAddOn = obj as TaxAddOn;
						if (taxAddOn != null)
						{
							existingTaxRate += taxAddOn.Rate;
							if (existingTaxRate > 90)
							{
								ErrorHandler.Instance.ShowError(UIContent.PricePercentAddOnRateTotal,
									UIContent.PricePercentAddOnRateTotal);
								return false;
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Copies or moves businesss objects to respective parent businesss objects.
		/// </summary>
		/// <param name="job">Job to perform this operation on.</param>
		/// <param name="parentObjects">Collection of parent objects where objects are going to be placed.</param>
		/// <param name="objects">Collection of business objects to move from.</param>
		/// <param name="action">Type of operation to perform.</param>
		/// <param name="userResponses">Keeps track of user's choices so an infinite loop of asking the same question will not result.</param>
		/// <returns>ArrayList of the new business objects.</returns>
		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects,
			BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
		{
			BusinessObject newBiz = null;
			ArrayList newBizs = new ArrayList();

			// The progress dialog is only used for more than 10 objects.
			bool useProgressBar = (objects.Count > 10);
			if (useProgressBar)
			{
				ProgressBarDialog.Instance.Init(objects.Count, string.Format(UIContent.Reproducing, HumanReadableName));
			}

			// The employment batch opens first and closes last, so the add-on batch sits inside
			// it.
			EmploymentFactory.GetFactory().BeginBatchOperation(job);
			BeginBatchOperation(job);
			foreach (object original in objects)
			{
				if (useProgressBar)
				{
					ProgressBarDialog.Instance.Step(string.Format(UIContent.Reproducing, original.ToString()));
				}

				if (original is TaxAddOn)
				{
					newBiz = ((TaxAddOn) original).CloneTo(job, (action & InsertActionFlags.Cut) > 0);
					// On a cut the moved objects are left out of the returned list, so only copies
					// are reported as new.
					if (newBiz != null && (action & InsertActionFlags.Cut) == 0)
					{
						newBizs.Add(newBiz);
					}
				}
			}

			if (useProgressBar)
			{
				ProgressBarDialog.Instance.WorkCompleted();
			}

			EndBatchOperation(job);
			EmploymentFactory.GetFactory().EndBatchOperation(job);

			return newBizs;
		}
		#endregion // Insertable Recommendations

		#region ToString

		/// <summary>
		/// Represents the business object factory as discriptive text.
		/// </summary>
		/// <returns>A system.string that represents the business object factory.</returns>
		public override string ToString()
		{
			return "Tax Add-On";
		}
		#endregion // ToString

		#region Member Variables

		private static readonly TaxAddOnFactory mInstance = new TaxAddOnFactory();

		#endregion // Member Variables
	}
}
