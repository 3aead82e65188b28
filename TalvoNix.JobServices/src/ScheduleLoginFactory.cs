using System;
using System.Collections;
using System.Data;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Factory that provides login credentials for scheduling.
	/// It also keeps track of the last used credentials in the runtime system and automatically retrieves
	/// that information for use the next time.
	/// </summary>
	public class ScheduleLoginFactory : BusinessObjectFactory, IMergeableFactory
	{
		private static readonly ScheduleLoginFactory mInstance = new ScheduleLoginFactory();

		/// <summary>
		/// Initialize this factory.
		/// </summary>
		public static void Initialize()
		{
			// The empty string and the localized default name are registered as localized values
			// for the instance column, so the local machine is offered in the pick list.
			mInstance.Init(new ScheduleLogin(), "ScheduleLogins");
			// Place the local machine at the top of the list.
			mInstance.AddLocalizedColumnValues("ScheduleServerInstanceName", new string[] { "", UIContent.DrarotroInstanceDefaultName });
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(GUI.StandardRegisterDialog);
		}

		/// <summary>
		/// Gets the registration dialog. This is overridden to get around the circular reference dependency.
		/// </summary>
		/// <returns>Registration dialog</returns>
		public override Type GetRegisterDialogTypeForEditing()
		{
			// The dialog type is resolved by name at runtime, so this assembly needs no
			// compile-time reference to ResourceServices; a wrong name yields null.
			return Type.GetType("TalvoNix.ResourceServices.GUI.JobPropertiesDialog, ResourceServices");
		}

		protected ScheduleLoginFactory()
		{
		}

		/// <summary>
		/// Version 2 has the local computer as an instance name which we must remove because it imports incorrectly
		/// in a multi-machine environment.
		/// </summary>
		/// <param name="columnName">Name of the property whose value we want to validate.</param>
		/// <param name="inputSource">Source of the property value or change being validated.</param>
		/// <param name="proposedValue">Property value being proposed for input validation.</param>
		/// <param name="validationResult">Validation result</param>
		/// <returns>true if validation passed</returns>
		protected internal override bool ValidatePredefinedValue(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			// The localized default instance name is turned into null before base validation, so
			// the stored value for the local machine is always null rather than the display text.
			if (columnName == "ScheduleServerInstanceName" &&
				UIContent.DrarotroInstanceDefaultName.Equals(proposedValue))
				proposedValue = null;
			return base.ValidatePredefinedValue(columnName, inputSource, ref proposedValue, ref validationResult);
		}

		/// <summary>
		/// Gets the predefined column values for the schedule server instance column.
		/// </summary>
		/// <param name="columnName">Name of the column whose values are required.</param>
		/// <returns>Schedule server instance predefined values.</returns>
		protected override object[] GetPredefinedValuesInternal(string columnName)
		{
			if (columnName == "ScheduleServerInstanceName")
			{
				// Server instance choices are read from the helper each time the pick list is
				// requested.
				return DrarotroScheduleHelper.GetScheduleServerInstanceNames();
			}
			return base.GetPredefinedValuesInternal(columnName);
		}

		/// <summary>
		/// Gets the predefined column values for the schedule database column.
		/// </summary>
		/// <param name="columnName">Name of the column whose values are required.</param>
		/// <param name="businessObjects">Used to scope queries.</param>
		/// <returns>Schedule database predefined values.</returns>
		protected override object[] GetPredefinedValuesInternal(string columnName, ArrayList businessObjects)
		{
			// Database choices depend on the server, so with no selected objects the base list is
			// used instead.
			if (columnName == "DatabaseName" && businessObjects.Count > 0)
			{
				ScheduleLogin[] scheduleLogins = businessObjects.OfType<ScheduleLogin>().ToArray();
				// The proposed value is read if present, so a server just typed but not yet
				// committed already scopes the database list.
				string serverName = scheduleLogins[0].GetColumnValueOrProposedValue("ScheduleServerInstanceName") as string;
				// If any selected login names a different server, serverName becomes null and the
				// loop stops; for example, two logins on "A" and one on "B" ask for choices with
				// null.
				for (int i = 1; i < businessObjects.Count && serverName != null; i++)
				{
					if (!serverName.Equals(scheduleLogins[i].GetColumnValueOrProposedValue("ScheduleServerInstanceName")))
						serverName = null;
				}
				return DrarotroScheduleHelper.GetScheduleDatabaseChoices(serverName);
			}
			return base.GetPredefinedValuesInternal(columnName, businessObjects);
		}

		/// <summary>
		/// Template method to upgrade specialized data from an original version of the job to the current format. This
		/// is called after properties have been loaded from the data table.
		/// </summary>
		/// <param name="job">Job being upgraded.</param>
		/// <param name="originalVersionNumber">Original version of the job.</param>
		/// <param name="isInternalRelease">Internal release of the job.</param>
		/// <param name="table">Database table containing the data to be upgraded.</param>
		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			if (job.IsLibraryJob && BidBuildVersion.IsVersionOlder(originalVersionNumber, "13.1.0.6"))
			{
				foreach (DataRow row in table.Select("ScheduleServerInstanceName='-Default-'"))
					row["ScheduleServerInstanceName"] = DBNull.Value;
			}
		}

		/// <summary>
		/// Gets the single instance of this factory.
		/// </summary>
		/// <returns>The factory instance.</returns>
		public static ScheduleLoginFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Schedule logins stay with their job and are not carried into new jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return false; }
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateScheduleLogin(job);
		}

		#region Create Schedule Login

		/// <summary>
		/// Create a new schedule login.
		/// </summary>
		/// <param name="job">Job to create the ScheduleLogin credentials on</param>
		/// <returns>ScheduleLogin credential</returns>
		public ScheduleLogin CreateScheduleLogin(Job job)
		{
			// CreateCommand carries the job so the factory can build the login through
			// NewBusinessObject.
			return (ScheduleLogin) CreateBusinessObject(job, new CreateCommand(job), null);
		}

		/// <summary>
		///  Internal command class inherited by other factories so they can pass parameters to the CreateBusinessObject method.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			/// <summary>
			/// The job is kept so that derived commands can read it through GetJob.
			/// </summary>
			private Job mJob;

			public CreateCommand(Job job)
			{
				mJob = job;
			}

            protected Job GetJob()
            {
                return mJob;
            }

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ScheduleLogin(mJob, (ScheduleLoginFactory) factory);
			}
		}

		#endregion

		public ScheduleLogin GetScheduleLogin(Job job, Guid UID)
		{
			return (ScheduleLogin) GetBusinessObject(job, UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ScheduleLogin(job, columnValues, this);
		}
	}
}
