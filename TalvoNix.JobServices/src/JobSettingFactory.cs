/*
 * A single shared factory manages a job's JobSetting rows in the "JobSettings" table, and
 * Initialize must run before it is used. Lookups load all of a job's settings and filter them by
 * Name in memory. InsertOrUpdateJobSetting creates a setting when no name matches and then
 * overwrites its Value and Category. The multiple-setting variant runs those calls inside a
 * BatchHelper for the job, then logs and rethrows any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for JobSettingFactory.
	/// </summary>
	public class JobSettingFactory : BusinessObjectFactory
	{
		#region Singleton

		private static readonly JobSettingFactory mInstance = new JobSettingFactory();

		public static void Initialize()
		{
			mInstance.Init(new JobSetting(), "JobSettings");
		}

		public static JobSettingFactory GetFactory()
		{
			return mInstance;
		}

		#endregion Singleton

		#region Implementation of BusinessObjectFactory

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Unlike the notes factory, a default object here is a newly created setting for the
			// job.
			return CreateJobSetting(job);
		}

		#endregion

		#region Methods Create Add Delete Commands

		//Create
		public JobSetting CreateJobSetting(Job job)
		{
			return (JobSetting)CreateBusinessObject(job, new JobSettingCreateCommand(job), new JobSettingGetCommand(""));
		}


		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new JobSetting(job, columnValues, this);
		}

		private class JobSettingCreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;

			public JobSettingCreateCommand(Job job)
			{
				mJob = job;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// Null column values are passed, so the new setting starts with no stored
				// Category, Name or Value.
				return new JobSetting(mJob, null, (JobSettingFactory)factory);
			}
		}


		//Get
		public IEnumerable<JobSetting> GetAll(Job job)
		{
			return GetBusinessObjects(job).Cast<JobSetting>();
		}

		public JobSetting GetByName(Job job, string name)
		{
			// The comparison is exact and case-sensitive, and it keeps the first match when names
			// repeat; it returns null when no setting matches.
			return GetAll(job).FirstOrDefault(setting => setting.Name == name);
		}

		private class JobSettingGetCommand : GetBusinessObjectCommand
		{
			public JobSettingGetCommand(string name)
			{
				mColumnValues["Name"] = name;
			}
		}


		#endregion Methods Create Add Delete Commands

		// Update

		public void InsertOrUpdateJobSetting(Job job, string name, string value, string category)
		{
			JobSetting setting = GetByName(job, name);

			if (setting == null)
			{
				setting = CreateJobSetting(job);
				// Name is set only on a new setting, and an existing setting keeps its Name.
				setting.Name = name;
			}

			setting.Value = value;
			// Category is replaced on every call, even when the setting already existed with a
			// different category.
			setting.Category = category;
		}

		public void InsertOrUpdateMultipleJobSettings(Job job, string category, System.Collections.Specialized.NameValueCollection nameValues)
		{
			// Failures are logged and then rethrown, so callers can tell that the batch failed.
			try
			{
				//This is basically a transaction commit, if all the items saved it will succeed, if not it will do an undo/abort
				using (BatchHelper helper = new BatchHelper(job, this))
				{
					//Instead of having the JobSetting owner create JobSettings we just create them here
					foreach (string key in nameValues.AllKeys)
					{
						// For example, keys "A" and "B" each become one insert or update, and all
						// of them share the single category argument.
						InsertOrUpdateJobSetting(job, key, nameValues[key], category);
					}
				}
			}
			catch (Exception ex)
			{
				TalvoNix.UtilityServices.Configuration.LogManager.Log(
					TalvoNix.UtilityServices.Configuration.Level.Error,
					"Unable to mark cost items as sent to SAP.\r\nJob:{0}\r\n{1}\r\n{2}",
					job.Code,
					ex.Message,
					ex.StackTrace
				);
				// A bare throw rethrows the original exception with its stack trace, after it has
				// been logged.
				throw;
			}
		}
	}
}
