using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// A business object class that represents User Tags.
	/// </summary>
	[Serializable]
	public class UserTag : BusinessObject
	{
		/// <summary>
		/// Constructs an empty UserTag object.
		/// </summary>
		protected internal UserTag() : base() {}

		/// <summary>
		/// Constructs a UserTag object.
		/// </summary>
		/// <param name="job">The job the object belongs to.</param>
		/// <param name="code">The code of the tag.</param>
		/// <param name="registerUID">The register the tag applies to.</param>
		/// <param name="fieldUID">The field the tag applies to.</param>
		/// <param name="factory">The factory that knows how to create
		/// and maintain the object.</param>
		protected internal UserTag(Job job, string code, Guid registerUID, Guid fieldUID, UserTagFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Code", code);
			SetColumnValueDirect("RegisterUID", registerUID);
			SetColumnValueDirect("FieldUID", fieldUID);
		}

		/// <summary>
		/// Constructs a UserTag object.
		/// </summary>
		/// <param name="columnValues">A collection of column names and
		/// values (name/value pairs) used to initialize member
		/// variables.</param>
		/// <param name="factory">The factory that knows how to create
		/// and maintain the object.</param>
		protected internal UserTag(Job job, object[] columnValues, UserTagFactory factory) : base(job, columnValues, factory)
		{
		}

		#region public methods

		/// <summary>
		/// This overriden method is used by a record dialog to get the type
		/// of record dialog it should use to edit business objects.
		/// </summary>
		/// <returns>The .Net Type of the record dialog.</returns>
		public override Type GetRecordDialogType()
		{
			return typeof(UserTagRecordDialog);
		}

		/// <summary>
		/// Gets an equivalent instance in the specified job.  If the
		/// specified job contains no tag with the same code, register
		/// and field, null will be returned.
		/// </summary>
		/// <param name="job">The job in which to look for a similar instance.
		/// </param>
		/// <param name="parent">The parent object under which to look for the
		/// instance.</param>
		/// <returns>The equivalent instance.</returns>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			UserTag userTag = null;

			if (!this.IsDeleted)
			{
				ArrayList userTags = this.mFactory.GetBusinessObjects(job, "Code", this.Code);
				Factory registerFactory1;
				Factory registerFactory2;
				Field fieldFactory1;
				Field fieldFactory2;
				// The loop stops at the first match. Tags from the two jobs are compared by table
				// name and field name, not by UID, because the same register or field can have
				// different UIDs in different jobs.
				for (int i = 0; i < userTags.Count && userTag == null; i++)
				{
					UserTag tempUserTag = (UserTag)userTags[i];
					registerFactory1 = FactoryFactory.GetFactory().GetFactory(job, tempUserTag.RegisterUID);
					fieldFactory1 = FieldFactory.GetFactory().GetField(job, tempUserTag.FieldUID);
					registerFactory2 = FactoryFactory.GetFactory().GetFactory(mJob, this.RegisterUID);
					fieldFactory2 = FieldFactory.GetFactory().GetField(mJob, this.FieldUID);

					// Two null factories count as equal, so a tag with no register matches only
					// another tag with no register. A null on one side only never matches.
					bool sameRegisterFactory = (registerFactory1 == null && registerFactory2 == null) || (registerFactory1 != null && registerFactory2 != null && registerFactory1.TableName == registerFactory2.TableName);
					bool sameFieldFactory = (fieldFactory1 == null && fieldFactory2 == null) || (fieldFactory1 != null && fieldFactory2 != null && fieldFactory1.FieldName == fieldFactory2.FieldName);

					if (sameRegisterFactory && sameFieldFactory)
					{
						userTag = tempUserTag;
					}
				}
			}

			return userTag;
		}

		/// <summary>
		/// Gives the business object an opportunity to validate the value
		/// of a proposed data column change.  This method is only called
		/// if all other validation passes.
		/// </summary>
		/// <param name="columnName">The name of the column in question.</param>
		/// <param name="inputSource">Where the change is coming from.</param>
		/// <param name="proposedValue">The new value of the column.</param>
		/// <param name="validationResult">Any errors resulting
		/// from the validation.</param>
		/// <returns>true if the validation passes, false otherwise.</returns>
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			bool result = base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);

			// Library jobs skip this check. In other jobs, the Jobs and Competitors registers are
			// rejected as tag targets. An empty register UID is allowed and means the tag applies
			// to no register.
			if (result && columnName == "RegisterUID" && !mJob.IsLibraryJob)
			{
				Guid empty = Guid.Empty;
				if (!empty.Equals(proposedValue))
				{
					Guid registerUID = (Guid)proposedValue;
					Factory registerFactory = FactoryFactory.GetFactory().GetFactory(mJob, registerUID);
					if (registerFactory != null)
					{
						if (registerFactory.TableName == "Jobs" ||
							registerFactory.TableName == "Competitors")
						{
							validationResult.AddError(columnName, GetHumanReadableName(columnName), 
								String.Format(UIContent.UserTagValidateLibraryRegisterTag, 
								BusinessObjectManager.Instance.GetFactory(registerFactory.TableName).HumanReadableName));
							result = false;
						}
					}
				}
			}

			return result;
		}

		#endregion

		#region public properties

		/// <summary>
		/// Gets or sets the Code property for this object.
		/// </summary>
		[DatabaseColumn("Code", SqlDbType.NVarChar, 260,
			 HumanReadableIndex = 0f,
			 IsDisplayField = true,
			 IsUniqueDescriptor = true,
			 IsMulticolumnUniqueField = true,
			 IsNullAllowed = false
			 )]
		public virtual string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		/// <summary>
		/// Gets or sets the Description property for this object.
		/// </summary>
		[DatabaseColumn("Description", SqlDbType.NVarChar, 260,
			 HumanReadableIndex = 0.5f)]
		public virtual string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		/// <summary>
		/// Gets or sets the RegisterUID property for this object.
		/// </summary>
		[DatabaseColumn("RegisterUID", SqlDbType.UniqueIdentifier, 16,
			 HumanReadableIndex = 1f,
			 FactoryName = "TalvoNix.JobServices.FactoryFactory",
			 IsMulticolumnUniqueField = true
			 )]
		public virtual Guid RegisterUID
		{
			get { return GetColumnGuid("RegisterUID"); }
			set
			{
				Guid oldValue = RegisterUID;
				// If the new register differs from the register that owns the current field, the
				// field is cleared so the tag never points at a field of another register. When
				// the clear does not take (FieldUID is still set afterwards), the register is put
				// back to its old value, so the register and field stay consistent.
				if (SetColumnValueDirect("RegisterUID", value) &&
					(FieldUID != Guid.Empty) &&
					(FieldFactory.GetFactory().GetField(mJob, FieldUID).FactoryUID != RegisterUID))
				{
					FieldUID = Guid.Empty;
					if (FieldUID != Guid.Empty)
					{
						RegisterUID = oldValue;
					}
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the FieldUID property for this object.
		/// </summary>
		[DatabaseColumn("FieldUID", SqlDbType.UniqueIdentifier, 16,
			 HumanReadableIndex = 2f,
			 FactoryName = "TalvoNix.JobServices.FieldFactory",
			 IsMulticolumnUniqueField = true)]
		public virtual Guid FieldUID
		{
			get { return GetColumnGuid("FieldUID"); }
			set { SetColumnValueDirect("FieldUID", value); }
		}

		#endregion

		public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
		{
			Filter filter = null;
			if (columnInfo.Factory is FieldFactory)
			{
				filter = new Filter();
				// The Condition is literal and uses NotEqual on FactoryUID. It is the first
				// condition, and the field-name conditions below are added after it as a child
				// filter.
				Condition condition = new Condition(filter, "FactoryUID", Condition.OperatorType.NOT_EQUAL, RegisterUID);
				condition.IsLiteral = true;
				filter.AddCondition(condition);

				Factory factory = null;
				if (mJob.IsLibraryJob)
				{
					factory = FactoryFactory.GetFactory().GetFactory(mJob, RegisterUID);
				}

				Filter orChildFilter = new Filter();
				// The field-name choices depend on the register. Only in a library job whose
				// register is the Jobs table are the choices limited to option tag fields matching
				// "Opt.*TagUID". Every other case uses the generic tag field patterns below.
				if (factory != null && factory.TableName == JobFactory.GetFactory().TableName)
				{
					// Only add a choice if the Factory the field points to is the JobFactory
					condition = new Condition(orChildFilter, "FieldName", Condition.OperatorType.LIKE, "Opt.*TagUID");
					orChildFilter.AddCondition(condition);
				}
				else
				{
					condition = new Condition(orChildFilter, "FieldName", Condition.OperatorType.LIKE, "UserTag");
					orChildFilter.AddCondition(condition);
					// Each pattern after the first is joined with And. The NotEqual entries
					// exclude those UID fields even when they match the like patterns.
					condition = new Condition(orChildFilter, "FieldName", Condition.OperatorType.LIKE, "Tag[1-5]UID"); condition.BooleanOp = Condition.BooleanType.AND;
					orChildFilter.AddCondition(condition);
					condition = new Condition(orChildFilter, "FieldName", Condition.OperatorType.NOT_EQUAL, "ChangeAssignmentUID"); condition.BooleanOp = Condition.BooleanType.AND;
					orChildFilter.AddCondition(condition);
					condition = new Condition(orChildFilter, "FieldName", Condition.OperatorType.NOT_EQUAL, "ChangeStatusUID"); condition.BooleanOp = Condition.BooleanType.AND;
					orChildFilter.AddCondition(condition);
					condition = new Condition(orChildFilter, "FieldName", Condition.OperatorType.NOT_EQUAL, "PipeTypeUID"); condition.BooleanOp = Condition.BooleanType.AND;
					orChildFilter.AddCondition(condition);
					condition = new Condition(orChildFilter, "FieldName", Condition.OperatorType.NOT_EQUAL, "PipeClassUID"); condition.BooleanOp = Condition.BooleanType.AND;
					orChildFilter.AddCondition(condition);
				}
				
				filter.AddFilter(orChildFilter);
			}
			else
			{
				filter = base.GetValidChoicesFilter(columnInfo);
			}

			return filter;
		}

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// FieldUID stays read-only until a register is chosen, because the field choices
			// depend on the register. PostInit adds the matching enabling dependency.
			if (columnName == "FieldUID" && RegisterUID == Guid.Empty)
			{
				return true;
			}
			else
			{
				return base.IsColumnReadOnly(columnName, inputSource);
			}
		}

		public override string ToString()
		{
			return Code;
		}
	}


	public class UserTagFactory : BusinessObjectFactory, IMergeableFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.JobServices.UserTagFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly UserTagFactory mInstance = new UserTagFactory();

		public static void Initialize()
		{
			// Init is given a blank UserTag as the template and "UserTags" as the table name.
			// Initialize must run before the singleton is used.
			mInstance.Init(new UserTag(), "UserTags");
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(StandardRegisterDialog);
		}

		public override Type GetRegisterDialogTypeForEditing()
		{
			return Type.GetType("TalvoNix.MainInterface.GUI.FoundationDataDialog, " +
				TalvoNix.CommonStrings.Tokens.FoldersAndFiles.EstimateAssemblyName);
		}

		protected UserTagFactory()
		{
		}

		public static UserTagFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Tags are copied into every new job.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default tag has an empty code and no register or field, so it is created without
			// a batch.
			return CreateUserTag(job, "");
		}

		protected override void PostInit()
		{
			base.PostInit();

			AddEnablingDependency("RegisterUID", new string[] { "FieldUID" });
		}

		public UserTag CreateUserTag(Job job, string code)
		{
			return CreateUserTag(job, code, Guid.Empty, Guid.Empty);
		}

		public UserTag CreateUserTag(Job job, string code, Guid registerUID, Guid fieldUID)
		{
			// A batch is opened only when a register is given, and the finally block closes it on
			// every path, including when creation throws.
			bool hasBatch = registerUID != Guid.Empty;
			try
			{
				if (hasBatch)
				{
					BeginBatchOperation(job, true);
				}
				// GetCommand looks up an existing tag with the same code, register and field, so
				// CreateBusinessObject can find a duplicate instead of adding a second one.
				return (UserTag)CreateBusinessObject(job, new CreateCommand(job, code, registerUID, fieldUID),
					 new GetCommand(code, registerUID, fieldUID));
			}
			finally
			{
				if (hasBatch)
				{
					EndBatchOperation(job);
				}
			}
		}

		public UserTag GetUserTag(Job job, string code, string tableName, string columnName)
		{
			UserTag userTag = null;
			Factory factory = FactoryFactory.GetFactory().GetFactory(job, tableName);
			Field field = (factory == null) ? null : FieldFactory.GetFactory().GetField(job, factory.UID, columnName);
			foreach (UserTag temp in GetBusinessObjects(job, "Code", code))
			{
				// A tag that matches the register and field wins at once and ends the search. A
				// tag with no register and no field is kept only as a fallback, and a later
				// generic match replaces an earlier one. If nothing matches, null is returned.
				if (factory != null && field != null && temp.RegisterUID == factory.UID && temp.FieldUID == field.UID)
				{
					userTag = temp;
					break;
				}
				else if (temp.RegisterUID == Guid.Empty && temp.FieldUID == Guid.Empty)
				{
					userTag = temp;
				}
			}

			return userTag;
		}

		public UserTag GetUserTag(Job job, Guid UID)
		{
			return (UserTag)GetBusinessObject(job, UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new UserTag(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string code, Guid registerUID, Guid fieldUID) : base()
			{
				mColumnValues["Code"] = code;
				mColumnValues["RegisterUID"] = registerUID;
				mColumnValues["FieldUID"] = fieldUID;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mCode;
			private Guid mRegisterUID;
			private Guid mFieldUID;

			public CreateCommand(Job job, string code, Guid registerUID, Guid fieldUID)
			{
				mJob = job;
				mCode = code;
				mRegisterUID = registerUID;
				mFieldUID = fieldUID;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new UserTag(mJob, mCode, mRegisterUID, mFieldUID, (UserTagFactory)factory);
			}
		}

		public override Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
		{
			Filter filter = null;
			if (columnInfo.Factory is FieldFactory)
			{
				filter = new Filter();
				// The factory-level filter for fields requires the key to equal Guid.Empty. For
				// registers, it keeps only factories whose HasTags is not true. Any other column
				// gets no filter, which is null.
				filter.AddCondition(KeyColumnName, Condition.OperatorType.EQUAL, Guid.Empty);
			}
			else if (columnInfo.Factory is FactoryFactory)
			{
				filter = new Filter();
				filter.AddCondition("HasTags", Condition.OperatorType.NOT_EQUAL, true);
			}

			return filter;
		}

		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			InsertActionFlags result = InsertActionFlags.None;

			if (source is UserTag)
			{
				// A tag from the same job is copied. A tag from any other job is moved. A source
				// that is not a UserTag gets None.
				if (((UserTag)source).JobAttachedTo == job)
				{
					result = InsertActionFlags.Copy;
				}
				else
				{
					result = InsertActionFlags.Move;
				}
			}

			return result;
		}

		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			object newObj = null;
			ArrayList insertedObjects = new ArrayList();
			BeginBatchOperation(job);

			foreach (object obj in objects)
			{
				if (obj is UserTag)
				{
					// CloneTo returns null when nothing is inserted, and such results are skipped.
					// The whole insert runs in one batch.
					newObj = ((UserTag)obj).CloneTo(job, (action & InsertActionFlags.Copy) > 0);

					if (newObj != null)
					{
						insertedObjects.Add(newObj);
					}
				}
			}
			
			EndBatchOperation(job);

			return insertedObjects;
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// Copy Description to Code field
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.2.2") &&
				originalVersionNumber.IndexOf("2004.1.5") < 0) // Special case to filter out some versions
			{
				foreach (DataRow row in table.Rows)
				{
					// Deleted and detached rows are skipped, because their values cannot be
					// written through the row indexer.
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						row["Code"] = row["Description"];
					}
				}
			}
		}
	}
}
