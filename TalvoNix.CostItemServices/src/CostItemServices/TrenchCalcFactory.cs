using System;
using System.Collections;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Singleton factory for trench calculations. At most one calc is looked up per cost item, and
	/// a calc with an empty CostItemUID is looked up by its code.
	/// </summary>
	public class TrenchCalcFactory : BusinessObjectFactory
	{
		/// <summary>
		/// Initialize instance
		/// </summary>
		public static void Initialize()
		{
            // Registers a prototype object and the table name the base factory works with;
            // AddLocalizedColumnValues below relies on that registration.
            mInstance.Init(new TrenchCalc(), "TrenchCalcs");
            // The stored code "<Previous Trench>" is shown to the user as a localized string;
            // UpgradeData deletes rows matching this stored literal, so both must use the same
            // text.
            mInstance.AddLocalizedColumnValues("Code", new string[] { "<Previous Trench>", UIContent.TrenchCalcCodePreviousTrench });
        }

        private Hashtable mCurrentTrenchCalcLevels = new Hashtable();

        /// <summary>
        /// Private Constructor
        /// </summary>
        private TrenchCalcFactory()
		{
		}

		/// <summary>
		/// Get a dictionary instance
		/// </summary>
		/// <returns></returns>
		public static TrenchCalcFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Returns the UI type used for registering batches of business objects.
		/// </summary>
		/// <returns></returns>		
		public override Type GetRegisterDialogType()
		{
			return typeof(GUI.TrenchCalculatorRegisterDialog);
		}

        /// <summary>
        /// Returns whether the factory has security fields, like created by, etc.
        /// </summary>
        public override bool HasSecurityFields
        {
            get { return true; }
        }

        /// <summary>
        /// Saved user preference for displaying trench dimensions in metric
        /// </summary>
        private const string UserPreferenceNameIsTrenchDisplayMetric = "IsTrenchDisplayMetric";
        /// <summary>
        /// Convenience variable to prevent repeated loading of user preferences
        /// </summary>
        private static object mIsMetricDisplay;

        /// <summary>
        /// Event fired when metric/imperial preference is changed
        /// </summary>
        public static event System.EventHandler IsMetricDisplayChanged;

        /// <summary>
        /// Returns whether trench dimensions should be displayed in metric or not
        /// </summary>
        internal static bool IsMetricDisplay
        {
            get
            {
                if(mIsMetricDisplay == null)
                {
                    // The preference is read once and cached as a boxed bool; a null field means
                    // "not loaded yet".
                    mIsMetricDisplay = UserPreferences.IsCheckedByDefault(UserPreferenceNameIsTrenchDisplayMetric, false);
                }
                return (bool)mIsMetricDisplay;
            }
            set
            {
                // Clearing the cache makes the next get reload the value that was just saved, so
                // readers never see a stale preference.
                mIsMetricDisplay = null;
                UserPreferences.SaveBooleanSetting(value, UserPreferenceNameIsTrenchDisplayMetric, false);
                if(IsMetricDisplayChanged != null)
                {
                    // Handlers receive a null sender and null args, so they must not dereference
                    // either and should only re-read IsMetricDisplay.
                    IsMetricDisplayChanged(null, null); // notify clients that they need to reload their
                }                                       // user preference
            }
        }

		/// <summary>
		/// Create a default TrenchCalc business object
		/// </summary>
		/// <returns></returns>
		override protected BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateTrenchCalc(job, null);
		}

		/// <summary>
		/// Create a new TrenchCalc object, or throw an exception if the object already exists
		/// </summary>
		/// <param name="job">Job that contains the TrenchCalc</param>
		/// <param name="code">Unique identifier for the TrenchCalc</param>
		/// <returns>BusinessObject reflecting the new TrenchCalc</returns>
		public TrenchCalc CreateTrenchCalc(Job job, string code)
		{
			// The GetCommand for the same code is passed along with the CreateCommand.
			// CreateCommand returns no "already exists" message, so a clash on the code does not
			// produce a custom error text.
			return (TrenchCalc)CreateBusinessObject(
				job, 
				new CreateCommand(job, code),
                new GetCommand(code));
        }

		/// <summary>
		/// Retrieve a TrenchCalc from the specified job by code
		/// </summary>
		/// <param name="job">Job containing TrenchCalc</param>
		/// <param name="code">Unique identifier for TrenchCalc</param>
		/// <returns>BusinessObject reflecting the TrenchCalc, or null if it doesn't exist</returns>
		public TrenchCalc GetTrenchCalc(Job job, string code)
		{
			return (TrenchCalc)GetBusinessObject(
				job, 
				new GetCommand(code));
		}

		/// <summary>
		/// Retrieve a TrenchCalc from the specified job by UID
		/// </summary>
		/// <param name="job">Job containing TrenchCalc</param>
		/// <param name="UID">Unique identifier for TrenchCalc</param>
		/// <returns>BusinessObject reflecting the TrenchCalc, or null if it doesn't exist</returns>
		public TrenchCalc GetTrenchCalc(Job job, Guid UID)
		{
			return (TrenchCalc)GetBusinessObject(
				job, 
				UID);
		}

        /// <summary>
        /// Retrieve a TrenchCalc from the specified job by CostItemUID
        /// </summary>
        /// <param name="job">Job containing TrenchCalc</param>
        /// <param name="costItemUID">Unique identifier for CostItem this calc is for</param>
        /// <returns>BusinessObject reflecting the TrenchCalc, or null if it doesn't exist</returns>
        public TrenchCalc GetTrenchCalcForCostItem(Job job, Guid costItemUID)
        {
            TrenchCalc retVal = null;
            // If several calcs carry the same CostItemUID, only the first one returned is used and
            // the others are ignored.
            ArrayList list = GetBusinessObjects(job, "CostItemUID", costItemUID);
            if(list.Count > 0)
            {
                retVal = (TrenchCalc)list[0];
            }

            return retVal;
        }

		/// <summary>
		/// Create a TrenchCalc object from the supplied data.
		/// </summary>
		/// <param name="job">Job that the business object is in</param>
		/// <param name="columnValues">Column data for TrenchCalc</param>
		/// <returns>BusinessObject reflecting the TrenchCalc</returns>
		override protected BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new TrenchCalc(job, columnValues, this);
		}

		/// <summary>
		/// Gets the allowed insert options based on the source and destination.
		/// </summary>
		/// <param name="job">The job.</param>
		/// <param name="source">The source.</param>
		/// <param name="dest">The dest.</param>
		/// <returns></returns>
		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			InsertActionFlags baseFlags = InsertActionFlags.None;
			if(source is TrenchCalc)
			{
				baseFlags = InsertActionFlags.Insert; 
			}
			return baseFlags;  
		}

		/// <summary>
		/// Insert cloned business objects.
		/// </summary>
		/// <param name="job"></param>
		/// <param name="objects"></param>
		/// <returns></returns>
		/// <remarks>Uses TrenchCalc clone method.</remarks>
		override protected ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			BusinessObject dupObject = null;
			ArrayList rObjects = new ArrayList();
			
			// A batch wraps all clones so they are committed together; EndBatchOperation is not in
			// a finally block, so an exception from CloneTo leaves the batch open.
			this.BeginBatchOperation(job);
				
			foreach (object obj in objects)
			{
				if (obj is TrenchCalc)
				{
					TrenchCalc myTrenchCalc = (TrenchCalc) obj;
					// The Edit flag is tested bitwise, so any action that includes Edit makes the
					// clone editable. A null clone is skipped, so the returned list can be shorter
					// than the input.
					dupObject = myTrenchCalc.CloneTo(job, ((action & InsertActionFlags.Edit) > 0));
					if (dupObject != null)
					{
						rObjects.Add(dupObject);
					}
				}
			}

			this.EndBatchOperation(job);
			
			return rObjects;
		}

        /// <summary>
        /// In release 10.0 Pipe Wall Thickness, Soft Soil Depth, and Cushion Cover were removed from the trench calculator.
        /// This function removes the <Previous Trench> calc if it was using these fields.
        /// </summary>
        /// <param name="job">Job to be updated.</param>
        /// <param name="originalVersionNumber">Version of the job's data before upgrade.</param>
        /// <param name="isInternalRelease">Indicates whether the data was upgraded to an internal release version.</param>
        /// <param name="table"> Datatable that needs to be updated from the job. Contains Trench Calc data from the job. </param>
        override protected void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Only data saved before 10.0 is touched; later jobs keep their "<Previous Trench>"
            // row.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.0"))
            {
                // The code literal is escaped with PrepForSql before it goes into the
                // DataTable.Select filter expression.
                string deleteQuery = string.Format("Code={0}", DataAccessManager.PrepForSql("<Previous Trench>"));

                DataRow[] deleteRows = table.Select(deleteQuery);

                foreach (DataRow row in deleteRows)
                {
                    // Rows already deleted or detached are skipped because calling Delete on them
                    // again would throw.
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {
                        row.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Gets information regarding the pipes/bedding/costitem currently being worked with in this Trench Calc
        /// </summary>
        /// <param name="job">Job to work with.</param>
        /// <param name="ci">CostItem to get information about.</param>
        /// <returns></returns>
        public TrenchData GetCostItemTrenchData(Job job, CostItem ci)
        {
            return GetCostItemTrenchData(job, ci.UID);
        }

        /// <summary>
        /// Gets information regarding the pipes/bedding/costitem currently being worked with in this Trench Calc
        /// </summary>
        /// <param name="job">Job to work with.</param>
        /// <param name="CostItemUID">UID of CostItem to get information about.</param>
        /// <returns></returns>
        public TrenchData GetCostItemTrenchData(Job job, Guid CostItemUID)
        {
            TrenchCalc trenchCalc = null;
            // With an empty UID no lookup is done and trenchCalc stays null. When no saved calc is
            // found, no trench data is returned.
            if (CostItemUID != Guid.Empty)
            {
                trenchCalc = GetTrenchCalcForCostItem(job, CostItemUID);
            }
            if (trenchCalc == null)
            {
                return default(TrenchData);
            }
                      
            TrenchData retVal = new TrenchData
            {
                //Information for the costItem
                CostItemUID = trenchCalc.CostItemUID,

                //Pipe and Trench Info used for Pipe Lengths
                PipeResourceUID = trenchCalc.PipeResourceUID,
                PipeResourceQuantity = trenchCalc.PipeResourceQuantity,

                //Bedding Info for resopectivve Bedings
                Bedding1VolumeResourceUID = trenchCalc.Bedding1VolumeResourceUID,
                Bedding1VolumeResourceQuantity = trenchCalc.Bedding1VolumeResourceQuantity,
                Bedding1WeightResourceUID = trenchCalc.Bedding1WeightResourceUID,
                Bedding1WeightResourceQuantity = trenchCalc.Bedding1WeightResourceQuantity,
 
                Bedding2VolumeResourceUID = trenchCalc.Bedding2VolumeResourceUID,
                Bedding2VolumeResourceQuantity = trenchCalc.Bedding2VolumeResourceQuantity,
                Bedding2WeightResourceUID = trenchCalc.Bedding2WeightResourceUID,
                Bedding2WeightResourceQuantity = trenchCalc.Bedding2WeightResourceQuantity,

                Bedding3VolumeResourceUID = trenchCalc.Bedding3VolumeResourceUID,
                Bedding3VolumeResourceQuantity = trenchCalc.Bedding3VolumeResourceQuantity,
                Bedding3WeightResourceUID = trenchCalc.Bedding3WeightResourceUID,
                Bedding3WeightResourceQuantity = trenchCalc.Bedding3WeightResourceQuantity,

                Bedding4VolumeResourceUID = trenchCalc.Bedding4VolumeResourceUID,
                Bedding4VolumeResourceQuantity = trenchCalc.Bedding4VolumeResourceQuantity,
                Bedding4WeightResourceUID = trenchCalc.Bedding4WeightResourceUID,
                Bedding4WeightResourceQuantity = trenchCalc.Bedding4WeightResourceQuantity,

                //Bedding Classes - Elevations, Conversions, Compactions
                Bedding1Elevation = trenchCalc.Bedding1Elevation,
                Bedding2Elevation = trenchCalc.Bedding2Elevation,
                Bedding3Elevation = trenchCalc.Bedding3Elevation,
                Bedding4Elevation = trenchCalc.Bedding4Elevation,

                TrenchLength = trenchCalc.TrenchLength,
                PipeDepth = trenchCalc.PipeDepth,
                PipeDiameter = trenchCalc.PipeDiameter,
                TrenchDepth = trenchCalc.TrenchDepth,
                TrenchWidth = trenchCalc.TrenchWidth,
                TrenchSlope = trenchCalc.TrenchSlope,
                HingeElevation = trenchCalc.HingeHeight,

                Bedding1Conversion = trenchCalc.Bedding1Conversion,
                Bedding2Conversion = trenchCalc.Bedding2Conversion,
                Bedding3Conversion = trenchCalc.Bedding3Conversion,
                Bedding4Conversion = trenchCalc.Bedding4Conversion,

                Bedding1Compaction = trenchCalc.Bedding1Compaction,
                Bedding2Compaction = trenchCalc.Bedding2Compaction,
                Bedding3Compaction = trenchCalc.Bedding3Compaction,
                Bedding4Compaction = trenchCalc.Bedding4Compaction,

                WasteFactor = trenchCalc.WasteFactor,
                ScaleToFit = trenchCalc.ScaleToFit,
                SwellFactor = trenchCalc.SwellFactor,

                CostItemNeatLineQuantity = trenchCalc.NeatLineQuantity,
                UseNeatLineQuantity = trenchCalc.UseNeatLineQuantity,
                CostItemWithSwellQuantity = trenchCalc.WithSwellQuantity,
                UseWithSwellQuantity = trenchCalc.UseWithSwellQuantity,
                SetCostItemQuantity = trenchCalc.SetCostItemQuantity
            };
            return retVal;
        }

        /// <summary>
        /// Inteface to save Trench Calc information. This information can then latter be accessed based on the costItem number
        /// </summary>
        /// <param name="job">Job to work with.</param>
        /// <param name="data">Trench Data Strcuture including all current data of the Trech Calculator form.</param>
        /// <param name="name">The lookup name of the Trench Calc.</param>
        /// <param name="CostItemUID">UID of CostItem</param>
        public void SaveTrenchData(Job job, TrenchData data, string name, Guid CostItemUID)
        {
            SaveTrenchData(job, data, name, CostItemUID, BusinessObjectFactory.CurrentBusinessRequest.UserName, BusinessObjectFactory.CurrentRequest.Time);
        }

        /// <summary>
        /// Inteface to save Trench Calc information. This information can then latter be accessed based on the costItem number
        /// </summary>
        /// <param name="job">Job to work with.</param>
        /// <param name="data">Trench Data Strcuture including all current data of the Trech Calculator form.</param>
        /// <param name="name">The lookup name of the Trench Calc.</param>
        /// <param name="CostItemUID">UID of CostItem.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="time">Time for creation of the calc.</param>
        public void SaveTrenchData(Job job, TrenchData data, string name, Guid CostItemUID, string userName, DateTime time)
        {
            // The batch helper groups the lookup, the possible create and the edit into one batch
            // that ends when the using block is disposed.
            using (BatchHelper bh = new BatchHelper(job, this))
            {
                TrenchCalc trenchCalc = null;
                // Calcs bound to a cost item are found by that item. Unbound calcs, such as the
                // "<Previous Trench>" entry, are found by name and created under that name if
                // missing.
                if (CostItemUID != Guid.Empty)
                {
                    trenchCalc = GetTrenchCalcForCostItem(job, CostItemUID);
                }
                else
                {
                    trenchCalc = GetTrenchCalc(job, name);
                }
                if (trenchCalc == null)
                {
                    trenchCalc = CreateTrenchCalc(job, name);
                }

                trenchCalc.BeginEdit();

                // This is written even when empty, so saving under a name detaches the calc from
                // any cost item.
                trenchCalc.CostItemUID = CostItemUID;

                trenchCalc.PipeResourceUID = data.PipeResourceUID;

                trenchCalc.Bedding1VolumeResourceUID = data.Bedding1VolumeResourceUID;
                trenchCalc.Bedding1WeightResourceUID = data.Bedding1WeightResourceUID;

                trenchCalc.Bedding2VolumeResourceUID = data.Bedding2VolumeResourceUID;
                trenchCalc.Bedding2WeightResourceUID = data.Bedding2WeightResourceUID;

                trenchCalc.Bedding3VolumeResourceUID = data.Bedding3VolumeResourceUID;
                trenchCalc.Bedding3WeightResourceUID = data.Bedding3WeightResourceUID;

                trenchCalc.Bedding4VolumeResourceUID = data.Bedding4VolumeResourceUID;
                trenchCalc.Bedding4WeightResourceUID = data.Bedding4WeightResourceUID;

                trenchCalc.SetCostItemQuantity = data.SetCostItemQuantity;

                trenchCalc.Bedding1Elevation = data.Bedding1Elevation;
                trenchCalc.Bedding2Elevation = data.Bedding2Elevation;
                trenchCalc.Bedding3Elevation = data.Bedding3Elevation;
                trenchCalc.Bedding4Elevation = data.Bedding4Elevation;

                trenchCalc.TrenchLength = data.TrenchLength;
                trenchCalc.PipeDepth = data.PipeDepth;
                trenchCalc.PipeDiameter = data.PipeDiameter;
                trenchCalc.TrenchDepth = data.TrenchDepth;
                trenchCalc.TrenchWidth = data.TrenchWidth;
                trenchCalc.TrenchSlope = data.TrenchSlope;
                trenchCalc.HingeHeight = data.HingeElevation;

                trenchCalc.Bedding1Conversion = data.Bedding1Conversion;
                trenchCalc.Bedding2Conversion = data.Bedding2Conversion;
                trenchCalc.Bedding3Conversion = data.Bedding3Conversion;
                trenchCalc.Bedding4Conversion = data.Bedding4Conversion;
                trenchCalc.Bedding1Compaction = data.Bedding1Compaction;
                trenchCalc.Bedding2Compaction = data.Bedding2Compaction;
                trenchCalc.Bedding3Compaction = data.Bedding3Compaction;
                trenchCalc.Bedding4Compaction = data.Bedding4Compaction;
                trenchCalc.WasteFactor = data.WasteFactor;
                trenchCalc.ScaleToFit = data.ScaleToFit;
                trenchCalc.SwellFactor = data.SwellFactor;

                // Quantities are stored only for calcs tied to a cost item. A named calc keeps its
                // dimensions but resets the cost-item and pipe quantities to zero. Bedding
                // quantities are left unchanged in that case.
                if (CostItemUID != Guid.Empty)
                {
                    trenchCalc.UseNeatLineQuantity = data.UseNeatLineQuantity;
                    trenchCalc.NeatLineQuantity = data.CostItemNeatLineQuantity;
                    trenchCalc.UseWithSwellQuantity = data.UseWithSwellQuantity;
                    trenchCalc.WithSwellQuantity = data.CostItemWithSwellQuantity;

                    trenchCalc.PipeResourceQuantity = data.PipeResourceQuantity;
                    trenchCalc.Bedding1VolumeResourceQuantity = data.Bedding1VolumeResourceQuantity;
                    trenchCalc.Bedding2VolumeResourceQuantity = data.Bedding2VolumeResourceQuantity;
                    trenchCalc.Bedding3VolumeResourceQuantity = data.Bedding3VolumeResourceQuantity;
                    trenchCalc.Bedding4VolumeResourceQuantity = data.Bedding4VolumeResourceQuantity;

                    trenchCalc.Bedding1WeightResourceQuantity = data.Bedding1WeightResourceQuantity;
                    trenchCalc.Bedding2WeightResourceQuantity = data.Bedding2WeightResourceQuantity;
                    trenchCalc.Bedding3WeightResourceQuantity = data.Bedding3WeightResourceQuantity;
                    trenchCalc.Bedding4WeightResourceQuantity = data.Bedding4WeightResourceQuantity;
                }
                else
                {
                    trenchCalc.UseNeatLineQuantity = false;
                    trenchCalc.NeatLineQuantity = 0.0;
                    trenchCalc.UseWithSwellQuantity = false;
                    trenchCalc.WithSwellQuantity = 0.0;
                    trenchCalc.PipeResourceQuantity = 0.0;
                }

                trenchCalc.EndEdit();

                // Created-by and modified-by fields are stamped after EndEdit with the given user
                // and time; the shorter overload takes these from the current request.
                trenchCalc.UpdateSecurityFields(userName, time);
            }
        }

        /// <summary>
        /// Employ the trench calc data.
        /// </summary>
        /// <param name="job">Job to work in.</param>
        /// <param name="data">Trench Calc data.</param>
        public void EmployTrenchData(Job job, TrenchData data)
        {
            // If the cost item no longer exists, nothing is applied and no error is raised.
            CostItem costItem = CostItemFactory.GetFactory().GetCostItem(job, data.CostItemUID);
            if (costItem == null)
            {
                return;
            }

            // All employments below are created inside one EmploymentFactory batch.
            using (BatchHelper bh = new BatchHelper(job, EmploymentFactory.GetFactory()))
            {
                // The take-off quantity is overwritten only when requested and nonzero, with a
                // 1E-8 tolerance. A zero result therefore never clears an existing quantity.
                if (data.SetCostItemQuantity && Math.Abs(data.CostItemQuantity) > 0.00000001) // 1E-8
                {
                    costItem.TakeOffQuantity = (Quantity)costItem.CreateViewDependentValue("TakeOffQuantity", data.CostItemQuantity, ViewDependentValueType.Stored);
                }
                
                // Resources are employed only on leaf cost items; for a parent item at most the
                // take-off quantity changes.
                if (costItem.IsLeaf)
                {
                    //wastefactor is used here to add an amount to the cost item's quantitylesswaste field for pipe
                    EmployTrenchData(job, costItem, data.PipeResourceUID, data.TrenchLength, data.PipeResourceQuantity, data.WasteFactor); 
                    EmployTrenchData(job, costItem, data.Bedding1VolumeResourceUID, data.Bedding1VolumeResourceQuantity);
                    EmployTrenchData(job, costItem, data.Bedding1WeightResourceUID, data.Bedding1WeightResourceQuantity);
                    EmployTrenchData(job, costItem, data.Bedding2VolumeResourceUID, data.Bedding2VolumeResourceQuantity);
                    EmployTrenchData(job, costItem, data.Bedding2WeightResourceUID, data.Bedding2WeightResourceQuantity);
                    EmployTrenchData(job, costItem, data.Bedding3VolumeResourceUID, data.Bedding3VolumeResourceQuantity);
                    EmployTrenchData(job, costItem, data.Bedding3WeightResourceUID, data.Bedding3WeightResourceQuantity);
                    EmployTrenchData(job, costItem, data.Bedding4VolumeResourceUID, data.Bedding4VolumeResourceQuantity);
                    EmployTrenchData(job, costItem, data.Bedding4WeightResourceUID, data.Bedding4WeightResourceQuantity);
                }
            }
        }

        /// <summary>
        /// Employ a given resource to a costItem via bedding
        /// </summary>
        /// <param name="job">Job to work in.</param>
        /// <param name="costItem">CostItem to work in.</param>
        /// <param name="resourceUID">UID of resource.</param>
        /// <param name="resourceQuantity">Quantity of employment.</param>
        private void EmployTrenchData(Job job, CostItem costItem, Guid resourceUID, double resourceQuantity)
        {
            // A bedding slot whose UID matches no resource is skipped, so unused slots cost
            // nothing.
            Resource resource = ResourceFactory.GetFactory().GetResource(job, resourceUID);
            if (resource == null)
            {
                return;
            }

            // Creates a new employment on each call, so running this twice for the same data adds
            // a second employment and does not update the first.
            ResourceEmployment item = EmploymentFactory.GetFactory().CreateEmployment(job, resource, costItem);
            item.QuantityLessWaste = (Quantity)item.CreateViewDependentValue("Quantity", resourceQuantity, ViewDependentValueType.Stored);
            // Bedding quantities are taken as final, so any default waste on the new employment is
            // cleared to zero.
            item.WastePercent = 0.0;
        }

        /// <summary>
        /// Employ a given resource to a costItem via bedding with waste.
        /// </summary>
        /// <param name="job">Job to work in.</param>
        /// <param name="costItem">CostItem to work in.</param>
        /// <param name="resourceUID">UID of resource.</param>
        /// <param name="resourceQuantityLessWaste">Quantity of the empolyment without waste.</param>
        /// <param name="resourceQuantity">Quantity of employment.</param>
        /// <param name="wastePercent">Waste factor.</param>
        private void EmployTrenchData(Job job, CostItem costItem, Guid resourceUID, double resourceQuantityLessWaste, double resourceQuantity, double wastePercent)
        {
            Resource resource = ResourceFactory.GetFactory().GetResource(job, resourceUID);
            if (resource == null)
            {
                return;
            }

            ResourceEmployment item = EmploymentFactory.GetFactory().CreateEmployment(job, resource, costItem);
            // Resources that allow waste get the trench length plus the waste factor. Other
            // resources get the full calculated quantity, and their waste percent is left as
            // created.
            if (resource.CanHaveWaste)
            {
                item.QuantityLessWaste = (Quantity)item.CreateViewDependentValue("Quantity", resourceQuantityLessWaste, ViewDependentValueType.Stored);
                item.WastePercent = wastePercent;
            }
            else
            {
                item.QuantityLessWaste = (Quantity)item.CreateViewDependentValue("Quantity", resourceQuantity, ViewDependentValueType.Stored);
            }
        }

        //Local variables, constants and nested class declarations
        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {
            public GetCommand(string code)
            {
                // Objects are looked up by their Code column only.
                mColumnValues["Code"] = code;
            }
        }

        protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
        {
            private Job mJob;
            private string mCode;

            /// <param name="job"></param>
            /// <param name="code"></param>
            public CreateCommand(Job job, string code)
            {
                mJob = job;
                mCode = code;
            }

            /// <param name="factory"></param>
            /// <returns></returns>
            override public BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new TrenchCalc(mJob, mCode, (TrenchCalcFactory)factory);
            }

            /// <param name="businessObject"></param>
            /// <returns></returns>
            override public string AlreadyExistsExceptionMessage(BusinessObject businessObject)
            {
                // A null message means no custom "already exists" text is supplied for a duplicate
                // code.
                return null;
            }
        }

        /// <summary>
        /// Instance of this class
        /// </summary>
        private static readonly TrenchCalcFactory mInstance = new TrenchCalcFactory();
	}
}
