/*
 * Single shared factory for ForecastMethod rows stored in the "ForecastMethods" table. Initialize
 * registers the table and pairs each fixed description with its localized interface caption.
 * UpgradeData adds any of the eight fixed methods missing from the table and, for data from an
 * older version, resets all three allow flags to true. The private constructor subscribes to job
 * updates, so when a job's IsForecastMethodRestrictionAllowed changes, every method of that job
 * re-announces its dependent columns inside one batch. Lookups go by Description or UID, with one
 * shortcut getter per fixed method.
 */
using System;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public class ForecastMethodFactory : BusinessObjectFactory, ILockedFactory, ICloudObsoleteFactory
	{
		#region initialization

		private static readonly ForecastMethodFactory mInstance = new ForecastMethodFactory();

		public static void Initialize()
		{
			mInstance.Init(new ForecastMethod(), "ForecastMethods");
			// The array alternates stored value and localized caption, so entries must stay in
			// pairs.
			mInstance.AddLocalizedColumnValues("Description", new string[] {
				ForecastMethod.Average, UserInterface.UIContent.ForecastMethodAverage
				, ForecastMethod.MostRecent, UserInterface.UIContent.ForecastMethodMostRecent
				, ForecastMethod.Planned, UserInterface.UIContent.ForecastMethodPlanned
				, ForecastMethod.Plug, UserInterface.UIContent.ForecastMethodPlug
				, ForecastMethod.Detailed, UserInterface.UIContent.ForecastMethodDetailed
				, ForecastMethod.CurrentBudget, UserInterface.UIContent.ForecastMethodCurrentBudget
				, ForecastMethod.Subordinates, UserInterface.UIContent.ForecastMethodSubordinates
				, ForecastMethod.None, UserInterface.UIContent.ForecastMethodNone});
		}

		private ForecastMethodFactory()
		{
			// The subscription is made once, when the static instance is constructed, and is never
			// removed.
			JobFactory.GetFactory().BusinessObjectsUpdated+=new BusinessObjectsUpdatedEventHandler(HandleJobsUpdated);
		}

		#endregion

		#region singleton methods

		public static ForecastMethodFactory GetFactory()
		{
			return mInstance;
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(TalvoNix.JobServices.GUI.StandardRegisterDialog);
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		#endregion

		#region object creation/retrieval

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default object has an empty description, which matches none of the fixed names,
			// so all its Is* flags stay false.
			return CreateForecastMethod(job, "");
		}

		public ForecastMethod CreateForecastMethod(Job job, string description)
		{
			// The GetCommand carries the same Description, the column marked unique on
			// ForecastMethod.
			return (ForecastMethod)CreateBusinessObject(job, new CreateCommand(job, description),
				new GetCommand(description));
		}

		private class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string description)
			{
				mColumnValues["Description"] = description;
			}
		}

		private class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mDescription;

			public CreateCommand(Job job, string description)
			{
				mJob = job;
				mDescription = description;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ForecastMethod(mJob, mDescription, (ForecastMethodFactory)factory);
			}
		}

		public ForecastMethod GetForecastMethod(Job job, string description)
		{
			// The lookup uses the stored Description value, so callers pass the constant names,
			// not localized captions.
			return (ForecastMethod)GetBusinessObject(job, "Description", description);
		}

		public ForecastMethod GetForecastMethod(Job job, Guid UID)
		{
			return (ForecastMethod)GetBusinessObject(job, UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ForecastMethod(job, columnValues, this);
		}

		#endregion

		public ForecastMethod GetPlannedForecastMethod(Job job)
		{
			// Each shortcut getter below looks up one of the ForecastMethod constants by
			// description.
			return GetForecastMethod(job, ForecastMethod.Planned);
		}

		public ForecastMethod GetAverageForecastMethod(Job job)
		{
			return GetForecastMethod(job, ForecastMethod.Average);
		}

		public ForecastMethod GetMostRecentForecastMethod(Job job)
		{
			return GetForecastMethod(job, ForecastMethod.MostRecent);
		}

		public ForecastMethod GetPlugForecastMethod(Job job)
		{
			return GetForecastMethod(job, ForecastMethod.Plug);
		}

		public ForecastMethod GetDetailedForecastMethod(Job job)
		{
			return GetForecastMethod(job, ForecastMethod.Detailed);
		}

		public ForecastMethod GetCurrentBudgetForecastMethod(Job job)
		{
			return GetForecastMethod(job, ForecastMethod.CurrentBudget);
		}

		public ForecastMethod GetSubordinatesForecastMethod(Job job)
		{
			return GetForecastMethod(job, ForecastMethod.Subordinates);
		}

		public ForecastMethod GetNoneForecastMethod(Job job)
		{
			return GetForecastMethod(job, ForecastMethod.None);
		}

		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			return InsertActionFlags.None;
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, System.Data.DataTable table)
		{
			// Each fixed method gets a row only if none exists; existing rows, including their
			// flags, are left alone here.
			CreateMissingDataRow(table, ForecastMethod.Planned);
			CreateMissingDataRow(table, ForecastMethod.Average);
			CreateMissingDataRow(table, ForecastMethod.MostRecent);
			CreateMissingDataRow(table, ForecastMethod.Plug);
			CreateMissingDataRow(table, ForecastMethod.Detailed);
			CreateMissingDataRow(table, ForecastMethod.CurrentBudget);
			CreateMissingDataRow(table, ForecastMethod.Subordinates);
			CreateMissingDataRow(table, ForecastMethod.None);

			// For data older than that version, every live row has all three flags forced to true,
			// overriding whatever was stored.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "12.0.0.39"))
			{
				foreach(DataRow row in table.Rows)
				{
					// Deleted and detached rows are skipped because their current values cannot be
					// written through the row indexer.
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						row["IsMethodAllowed"] = true;
						row["IsMethodAllowedAboveProgressByUser"] = true;
						row["IsMethodAllowedAboveCostsByUser"] = true;
					}
				}
			}
		}

		private void CreateMissingDataRow(DataTable table, string description)
		{
			// PrepForSql prepares the description for the DataTable.Select filter expression; with
			// no match, a row is added under a new GUID key with all flags true, the same defaults
			// SetDefaultValues uses.
			if (table.Select(string.Format("Description={0}", DataAccessManager.PrepForSql(description))).Length == 0)
			{
				DataRow row = table.NewRow();
				row[KeyColumnName] = Guid.NewGuid();
				row["Description"] = description;
				row["IsMethodAllowed"] = true;
				row["IsMethodAllowedAboveProgressByUser"] = true;
				row["IsMethodAllowedAboveCostsByUser"] = true;
				table.Rows.Add(row);
			}
		}

		private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs args)
		{
			foreach(BusinessObjectUpdatedEventArgs boArgs in args.UpdatedArgsList)
			{
				Job job = (Job)boArgs.UpdatedObject;
				// Only jobs that are ready and whose update includes that particular column
				// trigger the refresh.
				if (job.IsJobReady && boArgs.IsChanged("IsForecastMethodRestrictionAllowed"))
				{
					// BatchHelper wraps the refresh of all of the job's methods so their update
					// notifications are grouped together.
					using(new BatchHelper(job, this))
					{
						foreach(ForecastMethod fm in GetBusinessObjects(job))
						{
							fm.RefreshAll();
						}
					}
				}
			}
		}
	}
}
