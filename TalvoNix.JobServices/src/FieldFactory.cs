/*
 * Keeps a single shared factory for Field records, each keyed by a factory UID plus a field name
 * and carrying a caption. When a job that is not a bid master loads while it is being upgraded,
 * PostJobLoaded walks every registered factory's column infos and creates a Field for each
 * human-readable column that has none yet. Creation goes through CreateBusinessObject with a
 * CreateCommand that builds the Field and a GetCommand that carries the FactoryUID and FieldName
 * values. GetField by name loads all fields of one factory UID and scans them for the first exact
 * name match.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public class FieldFactory : BusinessObjectFactory, IStaticFactory, IBareBonesFactory, ILockedFactory
	{
		internal static bool NeedsUpgrade = false;

		private static readonly FieldFactory mInstance = new FieldFactory();

		public static void Initialize()
		{
			mInstance.Init(new Field(), "Fields");
		}

		public override Type GetRegisterDialogType()
		{
			return null;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		private FieldFactory()
		{
		}

		public static FieldFactory GetFactory()
		{
			return mInstance;
		}

		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);
			// Both conditions must hold: bid-master jobs and jobs the manager does not report as
			// upgrading skip field creation entirely.
			if (!job.IsBidMaster && BusinessObjectManager.Instance.IsJobUpgrading(job.Code))
			{
				foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
				{
					foreach (ColumnInfo columnInfo in factory.ColumnInfos)
					{
						// The Factories-table entry is resolved once per column, so a factory that
						// is missing there logs one issue for each of its columns and gets no
						// fields created.
						Factory cFactory = FactoryFactory.GetFactory().GetFactory(job, factory.TableName);
						if (cFactory == null)
						{
							LogManager.Log(Level.Issue, "Failed to find factory " + factory.HumanReadableName + " in Factories table!");
						}
						else if (columnInfo.IsHumanReadable &&
							 GetField(job, cFactory.UID, columnInfo.mColumnName) == null)
						{
							// Only columns flagged human-readable are added, and only when no
							// Field with that factory UID and column name exists, so repeated
							// upgrades do not add duplicates.
							CreateField(job, cFactory.UID, columnInfo.mColumnName, columnInfo.mCaption);
						}
					}
				}
			}
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default object uses an empty GUID and empty name and caption.
			return CreateField(job, Guid.Empty, "", "");
		}

		public Field CreateField(Job job, System.Guid factoryUID, string fieldName, string caption)
		{
			return (Field)CreateBusinessObject(job, new CreateCommand(job, factoryUID, fieldName, caption),
				new GetCommand(factoryUID, fieldName));
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(System.Guid factoryUID, string fieldName)
			{
				mColumnValues["FactoryUID"] = factoryUID;
				mColumnValues["FieldName"] = fieldName;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private System.Guid mFactoryUID;
			private string mFieldName;
			private string mCaption;

			public CreateCommand(Job job, System.Guid factoryUID, string fieldName, string caption)
			{
				mJob = job;
				mFactoryUID = factoryUID;
				mFieldName = fieldName;
				mCaption = caption;
			}

			protected Job GetJob()
			{
				return mJob;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new Field(mJob, mFactoryUID, mFieldName, mCaption, (FieldFactory)factory);
			}
		}

		public Field GetField(Job job, System.Guid factoryUID, string fieldName)
		{
			Field retVal = null;
			// All fields of the given factory UID are fetched first, then matched by name with
			// ordinal, case-sensitive string equality; a null list or no match returns null.
			ArrayList fields = GetBusinessObjects(job, "FactoryUID", factoryUID);
			if (fields != null)
			{
				// The loop condition also checks retVal, so scanning stops at the first match.
				for (int index=0; index<fields.Count && retVal == null; index++)
				{
					if (((Field)fields[index]).FieldName == fieldName)
						retVal = (Field)fields[index];
				}
			}
			return retVal;
		}

		public Field GetField(Job job, Guid UID)
		{
			return (Field)GetBusinessObject(job, UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Field(job, columnValues, this);
		}

		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			return InsertActionFlags.None;
		}
	}
}
