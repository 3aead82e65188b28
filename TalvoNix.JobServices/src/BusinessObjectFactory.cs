using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using static TalvoNix.DataAccess.Condition;
using TalvoNix.SecurityServices;


namespace TalvoNix.JobServices
{
	/// <summary>
	/// Represents a type of <see cref="BusinessObject"/>.
	/// </summary>
	public abstract partial class BusinessObjectFactory : IComparable, ICaptionProvider
	{
		/// <summary>
		/// Sends a work request for the given member, either blocking or asynchronously, locally or
		/// through the server.
		/// </summary>
		/// <param name="jobs">The <see cref="Job"/>s the work applies to.</param>
		/// <param name="instanceOrType">The instance or <see cref="Type"/> the method is called on.</param>
		/// <param name="methodName">The name of the method to call.</param>
		/// <param name="block"><b>true</b> to wait for the result; otherwise <b>false</b>.</param>
		/// <param name="isLocalWork"><b>true</b> if the work is done locally only.</param>
		/// <param name="taskName">The name of the task.</param>
		/// <param name="unused">Not used.</param>
		/// <param name="args">The arguments for the method.</param>
		/// <returns>The result of a blocking request; otherwise <b>null</b>.</returns>
		public static object RequestWork(Job[] jobs, object instanceOrType, string methodName, bool block, bool isLocalWork, string taskName, ImpossibleType unused, params object[] args)
		{
			// A blocking call returns the result of the work. A non-blocking call starts the work
			// without callbacks and always returns null.
			if (block)
			{
				if (isLocalWork)
					return BusinessObjectRequestManager.RequestLocalWork(jobs, instanceOrType, false, methodName, taskName, args);

				return BusinessObjectRequestManager.RequestWork(jobs, instanceOrType, methodName, taskName, args);
			}

			if (isLocalWork)
				BusinessObjectRequestManager.BeginRequestLocalWork(jobs, instanceOrType, false, methodName, taskName, null, null, args);
			else
				BusinessObjectRequestManager.BeginRequestWork(jobs, instanceOrType, methodName, taskName, null, null, args);

			return null;
		}

		/// <summary>
		/// Creates a work request for the given member without sending it.
		/// </summary>
		public static IRequest GetWorkRequest(Job[] jobs, object instance, string memberName, bool isProperty, bool block, bool isLocalWork, bool useServerTime, string taskName, object unused, params object[] args)
		{
			return BusinessObjectRequestManager.CreateWorkRequest(jobs, null, instance, memberName, isProperty, block, isLocalWork, useServerTime, taskName, args);
		}

		/// <summary>
		/// Sends a previously created work request.
		/// </summary>
		public static object RequestWorkCommon(IRequest r)
		{
			return BusinessObjectRequestManager.SendRequestCommon(r, null, null);
		}

		/// <summary>
		/// Requests a lock on the given task.
		/// </summary>
		public static string RequestTaskLock(string taskName)
		{
			return mServerProxy.RequestTaskLock(taskName);
		}

		/// <summary>
		/// Releases the lock on the given task.
		/// </summary>
		public static void UnlockTask(string taskName)
		{
			mServerProxy.UnlockTask(taskName);
		}

		/// <summary>
		/// Requests a lock on the given job.
		/// </summary>
		public static bool RequestJobLock(string jobCode, Guid jobUid, string reason, bool isInternalUpgrade = false)
		{
			return mServerProxy.RequestJobLock(jobCode, jobUid, reason, isInternalUpgrade);
		}

		/// <summary>
		/// Releases the lock on the given job.
		/// </summary>
		public static void UnlockJob(string jobCode)
		{
			mServerProxy.UnlockJob(jobCode);
		}

		/// <summary>
		/// Gets who holds the lock on the given job.
		/// </summary>
		public static string IsJobLocked(string jobCode)
		{
			return mServerProxy.IsJobLocked(jobCode);
		}

		/// <summary>
		/// Gets who holds the lock on the library job.
		/// </summary>
		public static string IsLibraryLocked()
		{
			// The library is locked as a job under the code "HDLibrary", the same code used for
			// the library connection in the dependency check.
			return mServerProxy.IsJobLocked("HDLibrary");
		}

		/// <summary>
		/// Gets whether this client holds the lock on the given job.
		/// </summary>
		public static bool HasJobLock(string jobCode)
		{
			return mServerProxy.HasJobLock(jobCode);
		}

		/// <summary>
		/// Gets the server time.
		/// </summary>
		public static DateTime GetTime()
		{
			return mServerProxy.GetTime();
		}

		/// <summary>
		/// Gets the server time in UTC.
		/// </summary>
		public static DateTime GetUTCTime()
		{
			return mServerProxy.GetUtcTime();
		}

		/// <summary>
		/// Gets the server date in UTC.
		/// </summary>
		public static DateTime GetUTCDate()
		{
			return mServerProxy.GetUtcDate();
		}

		/// <summary>
		/// Gets the time zone of the server.
		/// </summary>
		public static TimeZone GetTimeZone()
		{
			return mServerProxy.GetTimeZone();
		}

		/// <summary>
		/// Converts the given time to the local time of the server.
		/// </summary>
		public static DateTime ToLocalTime(DateTime dt)
		{
			// The conversion uses the server's time zone, not the client's, so results match
			// server timestamps.
			return GetTimeZone().ToLocalTime(dt);
		}

		/// <summary>
		/// Converts the given time to UTC using the time zone of the server.
		/// </summary>
		public static DateTime ToUniversalTime(DateTime dt)
		{
			return GetTimeZone().ToUniversalTime(dt);
		}

		/// <summary>
		/// Gets the users that are in the given job.
		/// </summary>
		public static string[] GetUsersInJob(Guid jobUid, string reasonToDropDisconnectedUsers)
		{
			return mServerProxy.GetUsersInJob(jobUid, reasonToDropDisconnectedUsers);
		}

		/// <summary>
		/// Gets whether the current thread is the business object thread.
		/// </summary>
		public static bool IsBusinessObjectThread
		{
			get
			{
				return BusinessObjectRequestProcessor.IsBusinessObjectThread;
			}
		}

		/// <summary>
		/// Gets whether the business object thread is alive.
		/// </summary>
		public static bool IsBusinessObjectThreadAlive
		{
			get
			{
				return BusinessObjectRequestProcessor.IsBusinessObjectThreadAlive;
			}
		}

		internal static void CheckBusinessObjectThreadState()
		{
			BusinessObjectRequestProcessor.CheckBusinessObjectThreadState();
		}

		/// <summary>
		/// Builds the text that describes a <see cref="BusinessObject"/> in a log entry.
		/// </summary>
		/// <param name="businessObject">The <see cref="BusinessObject"/> to describe.</param>
		/// <returns>The descriptor text.</returns>
		public static string ConstructLogDescriptor(BusinessObject businessObject)
		{
			StringBuilder descriptor = new StringBuilder();
			string name = businessObject.ToString();
			string readableName = businessObject.ReadableName;

			// Equal texts are written once. Otherwise the longer ToString text is used on its own,
			// or the readable name goes in front of it. For example, a name of "Task 12" and a
			// readable name of "Task" produce "Task 12".
			if (Equals(name, readableName))
				descriptor.Append(name);
			else if (name != null && readableName != null && name.Length > readableName.Length)
				descriptor.Append(name);
			else
				descriptor.AppendFormat("{0} {1}", readableName, name);

			// Use the description of the main parent when this object has none
			if (!businessObject.HasColumnValue("Description"))
			{
				ColumnInfo mainRelationColumn = businessObject.mFactory.MainRelationColumn;

				if (mainRelationColumn != null)
					businessObject = mainRelationColumn.Factory.GetBusinessObject(businessObject.JobAttachedTo, mainRelationColumn.Factory.KeyColumnName, businessObject.GetColumnValue(mainRelationColumn.mColumnName));
			}

			if (businessObject != null && businessObject.HasColumnValue("Description"))
			{
				// The description is not added when Description is the factory's unique descriptor
				// column. If the parent was substituted above, this check uses the parent's
				// factory.
				if (businessObject.mFactory.UniqueDescriptorColumnInfo == null || businessObject.mFactory.UniqueDescriptorColumnInfo.mColumnName != "Description")
				{
					string description = businessObject.GetColumnString("Description");

					if (description != null)
						descriptor.AppendFormat(" - '{0}'", description);
				}
			}

			return descriptor.ToString();
		}

		/// <summary>
		/// Builds a formatted log entry for a change to a <see cref="BusinessObject"/>.
		/// </summary>
		public static string ConstructFormattedLogEntry(BusinessObject bo, string propertyName, object oldValue, object newValue, string notes)
		{
			return ConstructFormattedLogEntry(bo, propertyName, oldValue, newValue, notes, null, null);
		}

		/// <summary>
		/// Builds a formatted log entry for a change to a <see cref="BusinessObject"/>, using the
		/// format of the column when no format string is given.
		/// </summary>
		public static string ConstructFormattedLogEntry(BusinessObject bo, string propertyName, object oldValue, object newValue, string notes, IFormatProvider formatProvider, string formatString)
		{
			string factoryName = bo.Factory.ToString();
			string logDescriptor = ConstructLogDescriptor(bo);

			if (formatString == null)
			{
				ColumnInfo columnInfo = bo.Factory.GetColumnInfo(propertyName);

				if (columnInfo != null && columnInfo.IsFormatable)
				{
					ICurrency currency = bo.DisplayedCurrency;
					// With no explicit format string, formatable columns take their format from
					// the object's decimal precision, field format and displayed currency. The
					// format provider comes back through the out argument, replacing whatever was
					// passed in.
					formatString = DecimalPrecisionController.GetFormatString(bo.GetDecimalPrecision(columnInfo), bo.GetFieldFormat(columnInfo), currency, out formatProvider);
				}
			}

			return ConstructFormattedLogEntry(factoryName, logDescriptor, propertyName, oldValue, newValue, notes, formatProvider, formatString);
		}

		/// <summary>
		/// Builds a formatted log entry of what was done (propertyName, for example "Insert
		/// Subordinate") to the described objects, with the old and new values where given.
		/// </summary>
		public static string ConstructFormattedLogEntry(string factoryName, string logDescriptor, string propertyName)
		{
			return ConstructFormattedLogEntry(factoryName, logDescriptor, propertyName, null, null, null);
		}

		public static string ConstructFormattedLogEntry(string factoryName, string logDescriptor, string propertyName, object oldValue)
		{
			return ConstructFormattedLogEntry(factoryName, logDescriptor, propertyName, oldValue, null, null);
		}

		public static string ConstructFormattedLogEntry(string factoryName, string logDescriptor, string propertyName, object oldValue, object newValue)
		{
			return ConstructFormattedLogEntry(factoryName, logDescriptor, propertyName, oldValue, newValue, null);
		}

		/// <summary>
		/// Builds a formatted log entry from its parts.
		/// </summary>
		public static string ConstructFormattedLogEntry(string factoryName, string logDescriptor, string propertyName, object oldValue, object newValue, string notes)
		{
			return ConstructFormattedLogEntry(factoryName, logDescriptor, propertyName, oldValue, newValue, notes, null, null);
		}

		/// <summary>
		/// Builds a formatted log entry from its parts.  Missing parts are replaced with
		/// <see cref="PropertyMemberNotFound"/> and the parts are separated by <see cref="PropertyDelimiter"/>.
		/// </summary>
		public static string ConstructFormattedLogEntry(string factoryName, string logDescriptor, string propertyName, object oldValue, object newValue, string notes, IFormatProvider formatProvider, string formatString)
		{
			// Every empty or null part is replaced with PropertyMemberNotFound so each field
			// position always holds text. Without this, an empty field would leave two delimiters
			// side by side.
			if (string.IsNullOrEmpty(factoryName))
				factoryName = PropertyMemberNotFound;

			if (string.IsNullOrEmpty(logDescriptor))
				logDescriptor = PropertyMemberNotFound;

			if (string.IsNullOrEmpty(propertyName))
				propertyName = PropertyMemberNotFound;

			// Values are checked through ToString because a non-null object can still render as
			// empty text, which would give the same empty field as a null.
			if (oldValue == null || string.Empty.Equals(oldValue.ToString()))
				oldValue = PropertyMemberNotFound;

			if (newValue == null || string.Empty.Equals(newValue.ToString()))
				newValue = PropertyMemberNotFound;

			if (string.IsNullOrEmpty(notes))
				notes = PropertyMemberNotFound;

			if (string.IsNullOrEmpty(formatString))
				formatString = PropertyMemberNotFound;

			string formatProviderText = CurrencyUtils.FormatProviderToString(formatProvider);

			if (string.IsNullOrEmpty(formatProviderText))
				formatProviderText = PropertyMemberNotFound;

			// The entry is one string: a fixed marker followed by nine fields, each joined by
			// PropertyDelimiter in a fixed order (factory, descriptor, property, old value, new
			// value, notes, format string, format provider). Anything that splits these entries
			// depends on this order and on no field being empty, so new fields should go at the
			// end.
			return "{82E469EF-EBF2-490a-A52E-872A251E97EE}" + PropertyDelimiter + factoryName + PropertyDelimiter + logDescriptor + PropertyDelimiter + propertyName + PropertyDelimiter + oldValue + PropertyDelimiter + newValue + PropertyDelimiter + notes + PropertyDelimiter + formatString + PropertyDelimiter + formatProviderText;
		}

		/// <summary>
		/// Verifies that the given <see cref="BusinessObject"/>s can be deleted.  In the library job
		/// this also checks that no timesheet data depends on them.
		/// </summary>
		/// <param name="job">The <see cref="Job"/> the <see cref="BusinessObject"/>s belong to.</param>
		/// <param name="businessObjects">The <see cref="BusinessObject"/>s to be deleted.</param>
		/// <exception cref="BusinessObjectDeleteException">Thrown if a <see cref="BusinessObject"/> is in use.</exception>
		protected internal virtual void VerifyingCanBeDeleted(Job job, ArrayList businessObjects)
		{
			OnBusinessObjectsVerifyCanBeDeleted(job, businessObjects);

			// Only library jobs get the database dependency check, and UserTagFactory is always
			// exempt. The subscriber check above runs for every job.
			if (!job.IsLibraryJob || this is UserTagFactory)
				return;

			string dependencyError = null;

			try
			{
				ArrayList uids = new ArrayList();

				foreach (BusinessObject bo in businessObjects)
					uids.Add(bo.UID);

				// The check runs as database work through DataAccessManager, addressed by method
				// name, so the name "VerifyCanBeDeletedInternalWork" must match the private method
				// below.
				dependencyError = (string)DataAccessManager.RequestDatabaseWork(typeof(BusinessObjectFactory), "VerifyCanBeDeletedInternalWork", new object[] { TableName, (Guid[])uids.ToArray(typeof(Guid)) });
			}
			catch (Exception ex)
			{
				// A failure during the check is logged and swallowed, which leaves dependencyError
				// null, so the delete is not blocked by it.
				LogManager.Log(ex);
			}

			if (dependencyError != null)
				throw new BusinessObjectDeleteException(UIContent.BusinessObjectFactoryErrorDeleteObjectInUse, dependencyError);
		}

		/// <summary>
		/// Checks the library database for timesheet data that refers to the given <see cref="BusinessObject"/>s.
		/// </summary>
		/// <param name="factoryTableName">The table name of the factory of the <see cref="BusinessObject"/>s.</param>
		/// <param name="businessObjectUids">The UIDs of the <see cref="BusinessObject"/>s.</param>
		/// <returns>An error message if a dependency exists; otherwise <b>null</b>.</returns>
		private static string VerifyCanBeDeletedInternalWork(string factoryTableName, Guid[] businessObjectUids)
		{
			const int batchSize = 500;
			SqlConnection connection = null;
			StringBuilder uidList = null;

			try
			{
				BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(factoryTableName);

				foreach (BusinessObjectRelation relation in factory.ChildRelations)
				{
					BusinessObjectFactory childFactory = BusinessObjectManager.Instance.GetFactory(relation.ChildTableName);

					if (childFactory is ITimesheetFactory || childFactory is ITimesheetChildFactory)
					{
						ColumnInfo childColumn = childFactory.GetColumnInfo(relation.ChildColumnName);

						// Owner columns and columns left out of SQL commands are skipped; only
						// non-owning references stored in the table are queried.
						if (!childColumn.IsOwner && childColumn.IsIncludedInSqlCommands)
						{
							// The library connection is opened lazily, only when a timesheet
							// relation actually needs checking, and then shared by every later
							// relation. If it cannot be opened, the delete is refused with an
							// error message rather than allowed.
							if (connection == null)
							{
								connection = DataAccessManager.GetDatabaseConnection("HDLibrary", true, false);

								if (connection == null)
									return UIContent.BusinessObjectFactoryErrorCannotClearForDelete;
							}

							ArrayList remainingUids = new ArrayList(businessObjectUids);
							bool moreToCheck = true;

							// Check the UIDs in batches
							while (moreToCheck)
							{
								if (uidList == null)
									uidList = new StringBuilder();
								else
									uidList.Remove(0, uidList.Length);

								bool hasDependents;

								using (SqlCommand command = DataAccessManager.CreateSqlCommand())
								{
									// Each batch takes at most batchSize UIDs from the front of
									// remainingUids, and each UID is passed as a numbered
									// parameter rather than written into the SQL text. The
									// parameter names restart at @uid0 for each batch because
									// every batch uses a new command.
									for (int i = 0; i < batchSize && i < remainingUids.Count; i++)
									{
										uidList.AppendFormat("@uid{0},", i);
										command.Parameters.AddWithValue("@uid" + i, remainingUids[i]);
									}

									// This drops the comma after the last "@uidN" placeholder. For
									// a batch of three the list "@uid0,@uid1,@uid2," becomes
									// "@uid0,@uid1,@uid2".
									uidList.Remove(uidList.Length - 1, 1);

									command.Connection = connection;
									command.CommandText = string.Format("SELECT UID FROM {0} WHERE {1} IN ({2})", childFactory.TableName, childColumn.mColumnName, uidList);

									using (SqlDataReader reader = command.ExecuteReader())
									{
										// Only the existence of one matching row matters, so a
										// single Read is enough to decide.
										hasDependents = reader.Read();
									}
								}

								// The first child table that has a dependent row ends the whole
								// check and returns its message. Later relations are not checked.
								if (hasDependents)
									return string.Format(UIContent.BusinessObjectFactoryErrorDeleteLibraryDependency, childFactory.HumanReadableName, factory.HumanReadableName);

								// With 1200 UIDs the batches hold 500, 500 and 200. After the
								// first two the list is cut by 500 each time, and the third batch
								// ends the loop because 200 is no more than batchSize.
								if (remainingUids.Count <= batchSize)
									moreToCheck = false;
								else
									remainingUids.RemoveRange(0, batchSize);
							}
						}
					}
				}
			}
			finally
			{
				// The finally block closes the connection on every path, including the early
				// returns from inside the loops. It may also run when no connection was ever
				// opened, in which case it receives null.
				DataAccessManager.CloseDatabaseConnection(connection);
			}

			return null;
		}

		/// <summary>
		/// Requests the deletion of the given <see cref="BusinessObject"/>s.
		/// </summary>
		public void RequestDeleteBusinessObjects(Job job, ArrayList businessObjects)
		{
			RequestDeleteBusinessObjects(job, businessObjects, false);
		}

		/// <summary>
		/// Requests the deletion of the given <see cref="BusinessObject"/>s.
		/// </summary>
		/// <param name="job">The <see cref="Job"/> the <see cref="BusinessObject"/>s belong to.</param>
		/// <param name="businessObjects">The <see cref="BusinessObject"/>s to delete.</param>
		/// <param name="createUndoRequest"><b>true</b> to create a request that restores the deleted objects.</param>
		/// <returns>The undo request, or <b>null</b> if none was created.</returns>
		public IRequest RequestDeleteBusinessObjects(Job job, ArrayList businessObjects, bool createUndoRequest)
		{
			if (businessObjects == null || businessObjects.Count == 0)
				return null;

			IRequest undoRequest = null;
			StringBuilder descriptors = new StringBuilder();

			foreach (BusinessObject bo in businessObjects)
				descriptors.Append(ConstructLogDescriptor(bo)).Append(", ");

			// This removes the trailing ", " after the last descriptor. The list can never be
			// empty here because empty input returned earlier.
			descriptors.Remove(descriptors.Length - 2, 2);

			// The descriptors of all objects become one log entry that also serves as the task
			// name. The undo task name below is made by replacing "Deleted" with "Undeleted" in
			// this text.
			string taskName = ConstructFormattedLogEntry(ToString(), "Deleted " + descriptors, null, null, null, null);
			// Both requests are only created here. The delete is sent further down; the undo
			// request is returned unsent for the caller to keep.
			IRequest deleteRequest = GetWorkRequest(new Job[] { job }, this, "DeleteBusinessObjects", false, true, IsLocalOnly, false, taskName, null, new object[] { job, businessObjects });

			if (createUndoRequest)
			{
				// The undelete info is taken before the delete request is sent, while the objects
				// still hold their values.
				ArrayList undeleteInfos = new ArrayList();

				foreach (BusinessObject bo in businessObjects)
					undeleteInfos.Add(bo.GetUndeleteInfo());

				undoRequest = GetWorkRequest(new Job[] { job }, this, "RestoreDeletedObjects", false, true, IsLocalOnly, false, taskName.Replace("Deleted", "Undeleted"), null, new object[] { undeleteInfos });
				((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = deleteRequest.UID;
			}

			BusinessObjectRequestManager.SendRequestCommon(deleteRequest, null, null);

			return undoRequest;
		}

		/// <summary>
		/// Deletes the given <see cref="BusinessObject"/>s.
		/// </summary>
		public void DeleteBusinessObjects(Job job, ArrayList businessObjects)
		{
			DeleteBusinessObjects(job, businessObjects, false, false);
		}

		/// <summary>
		/// Deletes the given <see cref="BusinessObject"/>s in one batch operation.
		/// </summary>
		/// <param name="job">The <see cref="Job"/> the <see cref="BusinessObject"/>s belong to.</param>
		/// <param name="businessObjects">The <see cref="BusinessObject"/>s to delete.</param>
		/// <param name="safely"><b>true</b> to skip the objects that cannot be deleted.</param>
		/// <param name="force"><b>true</b> to force the deletion.</param>
		public virtual void DeleteBusinessObjects(Job job, ArrayList businessObjects, bool safely, bool force)
		{
			// The progress dialog is shown only for more than ten objects, and only when the
			// factory has ShowDeleteProgress turned on.
			bool showProgress = ShowDeleteProgress && businessObjects.Count > 10;

			if (showProgress)
				ProgressBarDialog.Instance.Init(businessObjects.Count, UIContent.BusinessObjectFactoryProgressDeletingTitle);

			// All deletions run inside one batch operation, so per-object events can be collected
			// and raised together when EndBatchOperation runs.
			BeginBatchOperation(job, true);
			try
			{
				// The state returned by PreDeleteBusinessObjects is handed unchanged to
				// PostDeleteBusinessObjects, which lets a derived factory carry data across the
				// deletion.
				object preDeleteState = PreDeleteBusinessObjects(job, businessObjects);

				foreach (BusinessObject bo in businessObjects)
				{
					if (showProgress)
						ProgressBarDialog.Instance.Step(string.Format(UIContent.BusinessObjectFactoryProgressDeletingStep, bo.ToString()));

					if (safely)
					{
						try
						{
							// In safe mode an object that fails its delete check is skipped quietly,
							// and the remaining objects are still deleted.
							bo.VerifyCanBeDeleted();
						}
						catch (BusinessObjectDeleteException)
						{
							continue;
						}
					}

					bo.Delete(null, force);
				}

				// The post-delete hook runs before the batch ends, so it still runs inside the batch.
				PostDeleteBusinessObjects(job, preDeleteState);
			}
			finally
			{
				EndBatchOperation(job);

				if (showProgress)
					ProgressBarDialog.Instance.WorkCompleted();
			}
		}

		/// <summary>
		/// Called before the given <see cref="BusinessObject"/>s are deleted.
		/// </summary>
		/// <returns>A state object that is passed to <see cref="PostDeleteBusinessObjects"/>.</returns>
		protected virtual object PreDeleteBusinessObjects(Job job, ArrayList businessObjects)
		{
			return null;
		}

		/// <summary>
		/// Called after the <see cref="BusinessObject"/>s were deleted.
		/// </summary>
		protected virtual void PostDeleteBusinessObjects(Job job, object args)
		{
		}

		/// <summary>
		/// Gets the <see cref="BusinessObject"/>s that are actually deleted for the given ones.
		/// </summary>
		public virtual ArrayList GetBusinessObjectsToDelete(Job job, ArrayList businessObjects)
		{
			return businessObjects;
		}

		/// <summary>
		/// Gets the factory whose <see cref="BusinessObject"/>s are actually deleted.
		/// </summary>
		public virtual BusinessObjectFactory GetBusinessObjectFactoryToDelete()
		{
			return this;
		}

		/// <summary>
		/// Gets whether a block of several rows is being inserted.
		/// </summary>
		public static bool IsInsertingMultiRowBlock
		{
			get
			{
				return mIsInsertingMultiRowBlock;
			}
		}

		private Hashtable mBusinessObjectEventHandlersEnabled = new Hashtable();
		private EventHandlerList mBusinessObjectsUpdatedEvents = new EventHandlerList();
		private EventHandlerList mBusinessObjectsDeletedEvents = new EventHandlerList();
		private EventHandlerList mBusinessObjectsCreatedEvents = new EventHandlerList();
		private EventHandlerList mBusinessObjectsChangedEvents = new EventHandlerList();
		private EventHandlerList mBusinessObjectCanBeDeletedEvents = new EventHandlerList();
		private ArrayList mProcessDataColumnEventList = new ArrayList();
		private Hashtable mBatchConstraintsDisabledDepthsByJob = new Hashtable();
		private Hashtable mBatchOperationDepthsByJob = new Hashtable();
		private Hashtable mBatchOperationExInProgressByJob = new Hashtable();
		private Hashtable mBatchQuestioningDepthsByJob = new Hashtable();
		private HashSet<Job> mJobsEndingBatchOperation = new HashSet<Job>();

		private Hashtable mParentRelationsByName = new Hashtable();
		private BusinessObjectRelation[] mParentRelations = new BusinessObjectRelation[0];
		private BusinessObjectRelation[] mChildRelations = new BusinessObjectRelation[0];
		private Hashtable mChildRelationsByName = new Hashtable();

		/// <summary>
		/// Maps column names to index positions in the array returned by <see cref="GetColumnValues"/>.
		/// </summary>
		public Hashtable mColumnValueIndices = new Hashtable(20, 0.1f);

		/// <summary>
		/// The index of the key column in the values array returned by <see cref="GetColumnValues"/>.
		/// </summary>
		public int mKeyColumnIndex = -1;

		/// <summary>
		/// The index of the SaveId column in the values array returned by <see cref="GetColumnValues"/>.
		/// </summary>
		public int mSaveIdColumnIndex = -1;

		/// <summary>
		/// The index of the unit of measure column in the values array returned by <see cref="GetColumnValues"/>.
		/// </summary>
		public int mUnitOfMeasureColumnIndex = -1;
		private Hashtable mUpdateables = new Hashtable();

		/// <summary>
		/// Holds the loaded instances of <see cref="BusinessObject"/>s
		/// </summary>
		protected Hashtable mInstances = new Hashtable();

		/// <summary>
		/// Holds the sorted instances of <see cref="BusinessObject"/>s 
		/// </summary>
		private Hashtable mSortedInstances = new Hashtable();

		/// <summary>
		/// Holds the <see cref="BusinessObject"/>s that are formed in a relation hierarchy and which are loaded with
		/// lookup tables to help in finding child <see cref="BusinessObject"/>s in a parent
		/// </summary>
		protected Hashtable mFastInstances = new Hashtable();

		/// <summary>
		/// Maps a unique constraint description to a HashSet of UIDs in that index that may
		/// not remain unique after the associated batch operation (which is why this Hashtable
		/// is cleared by EndBatchOperation).  See
		/// <see cref="BusinessObjectFactory.CreateBusinessObjectUniqueConstraintViolation"/>.
		/// </summary>
		private Hashtable mPotentialUniqueConstraintViolators = new Hashtable();

		/// <summary>
		/// Holds <see cref="BusinessObject"/> <see cref="Guid"/>s that have not been loaded but are allowed
		/// for use.  These arrive from <see cref="OLELinkMapping"/>
		/// </summary>
		public Hashtable mAllowedInstances = new Hashtable();

		/// <summary>
		/// Holds <see cref="Guid"/>s of recently deleted <see cref="BusinessObject"/>s.
		/// </summary>
		/// <remarks>
		/// This is used to determine if properties are being accessed in deleted objects
		/// that will eventually undeleted (via undo or applying to a submittal) which would
		/// regenerate the <see cref="BusinessObject"/> and any old references would not be
		/// properly reconnected.
		/// </remarks>
		protected Hashtable mDeletedBusinessObjectUids = new Hashtable();

		/// <summary>
		/// Holds the columns for this <see cref="BusinessObjectFactory"/>
		/// </summary>
		internal Dictionary<string, ColumnInfo> mColumns = new Dictionary<string, ColumnInfo>();

		/// <summary>
		/// Holds the local column name to <see cref="BusinessObjectFactory"/> for the enablement column on <see cref="ViewDependentColumn"/>s with the same enablement column.
		/// </summary>
		internal Hashtable mEnablementDependencies = new Hashtable();

		/// <summary>
		/// Holds the local column name to <see cref="ViewDependentColumn"/> map for all the <see cref="ViewDependentColumn"/>s.
		/// </summary>
		internal Dictionary<string, ViewDependentColumn> mViewDependentColumns = new Dictionary<string, ViewDependentColumn>();

		/// <summary>
		/// Maps column names to a reverse lookup of unlocalized and localized values.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> mLocalizedColumnValueMap = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// Holds collection of <see cref="BusinessObject"/>s that were updated during a batch operation
		/// </summary>
		private Hashtable mCachedUpdatedObjects = new Hashtable();

		/// <summary>
		/// Holds collection of <see cref="BusinessObject"/>s that were created during a batch operation
		/// </summary>
		private Hashtable mCachedCreatedObjects = new Hashtable();

		/// <summary>
		/// Holds collection of <see cref="BusinessObject"/>s that were deleted during a batch operation
		/// </summary>
		private Hashtable mCachedDeletedObjects = new Hashtable();

		/// <summary>
		/// Holds the <see cref="BusinessObject"/>s that were created as clones of other business objects and
		/// the original, keyed by the destination job.  Where the original is the index key, the clone is the
		/// value in the dictionary (e.g. mObjectsClonedInBatch[sourceBo] dictionary["dest]["orig"] = bo). 
		/// </summary>
		private Dictionary<Job, Dictionary<BusinessObject, BusinessObject>> mObjectsClonedInBatch = new Dictionary<Job, Dictionary<BusinessObject, BusinessObject>>();

		/// <summary>
		/// The collections of all the clone events that were raised by this factory during a batch operation.
		/// </summary>
		private Dictionary<Job, BusinessObjectsClonedEventArgs> mCachedClonedObjects = new Dictionary<Job, BusinessObjectsClonedEventArgs>();

		/// <summary>
		/// Overwrite if the factory wants to show the delete progress dialog when
		/// processing deletes.
		/// </summary>
		protected bool ShowDeleteProgress = true;

		/// <summary>
		/// List of column names that are used for fast instance lookup
		/// </summary>
		internal ArrayList mFastLookupColumnNames = new ArrayList();

		/// <summary>
		/// List of sorted column names that are used for fast instance lookup
		/// </summary>
		private ArrayList mSortedFastLookupColumns = new ArrayList();

		/// <summary>
		/// List of columns that need to be recalculated when the sort is rebuilt
		/// </summary>
		private Hashtable mRecalculateSortColumns = new Hashtable();

		private int mSqlTableID = -1;

		#region IFactory Members

		/// <summary>
		/// Gets the <see cref="AbstractRegisterDialog"/> <see cref="Type"/> to be shown to browse instances
		/// of this Factory.
		/// </summary>
		/// <returns>
		/// An <see cref="AbstractRegisterDialog"/> derived class <see cref="Type"/>.
		/// </returns>
		public virtual Type GetRegisterDialogType()
		{
			return null;
		}

		/// <summary>
		/// Gets the <see cref="AbstractRegisterDialog"/> <see cref="Type"/> to be shown to edit instances
		/// of this Factory.
		/// </summary>
		/// <returns>
		/// An <see cref="AbstractRegisterDialog"/> derived class <see cref="Type"/>.
		/// </returns>
		public virtual Type GetRegisterDialogTypeForEditing()
		{
			return GetRegisterDialogType();
		}

		/// <summary>
		/// Gets whether this factory supports the caching of its <see cref="AbstractSelectionRegisterUserControl"/>.
		/// </summary>
		public virtual bool CanCacheSelectionRegister
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the predefined values for the given column, localized where the column is localized.
		/// </summary>
		/// <param name="columnName">The name of the column.</param>
		/// <returns>The predefined values.</returns>
		public object[] GetPredefinedValues(string columnName)
		{
			object[] values = GetPredefinedValuesInternal(columnName);
			values = LocalizePredefinedValues(columnName, values);
			return values;
		}

		/// <summary>
		/// Gets the unlocalized predefined values for the given column.
		/// </summary>
		protected virtual object[] GetPredefinedValuesInternal(string columnName)
		{
			return mEmptyStringArray;
		}

		/// <summary>
		/// Gets the predefined values for the given column and <see cref="BusinessObject"/>s,
		/// localized where the column is localized.
		/// </summary>
		/// <param name="columnName">The name of the column.</param>
		/// <param name="businessObjects">The <see cref="BusinessObject"/>s the values are for.</param>
		/// <returns>The predefined values.</returns>
		public object[] GetPredefinedValues(string columnName, ArrayList businessObjects)
		{
			object[] values = GetPredefinedValuesInternal(columnName, businessObjects);
			values = LocalizePredefinedValues(columnName, values);
			return values;
		}

		/// <summary>
		/// Gets the unlocalized predefined values for the given column and <see cref="BusinessObject"/>s.
		/// </summary>
		protected virtual object[] GetPredefinedValuesInternal(string columnName, ArrayList businessObjects)
		{
			return mEmptyStringArray;
		}

		/// <summary>
		/// Replaces the predefined values with their localized values if the column is localized.
		/// </summary>
		private object[] LocalizePredefinedValues(string columnName, object[] predefinedValues)
		{
			object[] localizedValues = predefinedValues;

			// Localization writes into a new array, so the array returned by
			// GetPredefinedValuesInternal is never changed. Values that have no localized mapping
			// keep their original value, and nulls stay null.
			if (predefinedValues != null && GetColumnInfo(columnName).IsLocalized)
			{
				localizedValues = new object[predefinedValues.Length];

				for (int i = 0; i < localizedValues.Length; i++)
				{
					object value = predefinedValues[i];
					localizedValues[i] = value;

					if (value != null)
					{
						string localizedValue = MapLocalizedValue(columnName, value.ToString(), false);

						if (localizedValue != null)
							localizedValues[i] = localizedValue;
					}
				}
			}

			return localizedValues;
		}

		/// <summary>
		/// Gets whether controls that display lists of this factory should be automatically populated
		/// with <see cref="BusinessObject"/>s in the factory.
		/// </summary>
		public virtual bool AutoPopulateRegisterColumns
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the enumerated <see cref="Type"/> for the specified column if one exists.
		/// </summary>
		/// <param name="columnName">The name of the column.</param>
		/// <returns>The enum <see cref="Type"/> registered to the specified column or <b>null</b> if
		/// none is registered.</returns>
		public virtual Type GetEnumeration(string columnName)
		{
			return null;
		}

		/// <summary>
		/// Returns whether the value of a <see cref="ColumnInfo"/> should be restored by
		/// <see cref="RestoreDeletedObjectCore"/>.
		/// </summary>
		/// <param name="columnInfo"><see cref="ColumnInfo"/>.  The given desired column.</param>
		/// <returns><see cref="bool"/>.  Whether to include the column.</returns>
		/// <remarks>This method defaults to !columnInfo.IsKeyField &amp;&amp; columnInfo.CanWrite.</remarks>
		protected virtual bool IsRestorableColumn(ColumnInfo columnInfo)
		{
			return !columnInfo.IsKeyField && columnInfo.CanWrite;
		}

		/// <summary>
		/// Takes an individual <see cref="BusinessObject"/>, along with its undelete info, 
		/// and recovers its properties.
		/// </summary>
		/// <param name="bo">The <see cref="BusinessObject"/> to recover.</param>
		/// <param name="undeleteInfo">The properties of the <see cref="BusinessObject"/> it originally had.</param>
		/// <param name="setDirect"><b>true</b> to set the properties directly without firing
		/// notification events; <b>false</b> if notification events should be fired.</param>
		public void RestoreDeletedObjectCore(BusinessObject bo, UndeleteInfo undeleteInfo, bool setDirect)
		{
			// Get the array of original column values.
			object[] columnValues = undeleteInfo.ColumnValues;

			// Apply the column values to the restored object
			foreach (ColumnInfo columnInfo in ColumnInfos)
			{
				if (IsRestorableColumn(columnInfo))
				{
					// The saved values array is positioned through mColumnValueIndices, so it must
					// have been produced with the same column layout as this factory has now.
					object value = columnValues[(int) mColumnValueIndices[columnInfo.mColumnName]];

					// View-dependent values are cloned for the restored object rather than shared
					// with the saved undelete info.
					if (value is IViewDependentValue)
						value = ((IViewDependentValue) value).Clone(bo, true);

					// Foreign-key GUID columns go through RestoreGuid instead of a plain property
					// set. The remaining branches choose, in order, an indexed set, a direct set
					// without events when setDirect is true, and otherwise a normal property set.
					if (columnInfo.Type == SqlDbType.UniqueIdentifier && columnInfo.Factory != null)
						bo.RestoreGuid(columnInfo.mColumnName, (Guid) value);
					else if (columnInfo.mIndex > -1)
						columnInfo.SetPropertyOnBusinessObject(bo, value, columnInfo.mIndex);
					else if (setDirect)
						bo.SetColumnValueDirect(columnInfo.mColumnName, value);
					else
						columnInfo.SetPropertyOnBusinessObject(bo, value);
				}
			}

			// Reset the calculated columns
			bo.CreateInputControls(undeleteInfo.ProtectedColumnNames);

			// The old key is read from the saved column values, not from the object, because the
			// restored object may carry a new UID. Listeners use the old/new pair to reconnect
			// their references.
			OnBusinessObjectUidChanged(bo.JobAttachedTo, this, (Guid) columnValues[mKeyColumnIndex], bo.UID);
		}

		/// <summary>
		/// Restores a previously deleted set of <see cref="BusinessObject"/>s.
		/// </summary>
		/// <param name="undeleteInfos">The properties of the <see cref="BusinessObject"/> it originally had.</param>
		protected virtual void RestoreDeletedObjects(ArrayList undeleteInfos)
		{
		}

		/// <summary>
		/// Looks in the given <see cref="IDictionary"/> for a mapping from an original foreign key <see cref="Guid"/>
		/// to a new foreign key <see cref="Guid"/> and returns the new mapping if found or it returns the original
		/// foreign key <see cref="Guid"/> if no mapping was found.
		/// </summary>
		/// <param name="uidMap"><see cref="IDictionary"/>.  A map of old UID's to new UID's.</param>
		/// <param name="childUndeleteInfo"><see cref="UndeleteInfo"/>.  The child undelete
		/// information.</param>
		/// <param name="childFactory"><see cref="BusinessObjectFactory"/>.  The child
		/// factory.</param>
		/// <param name="parentColumnName"><see cref="string"/>.  The column name referring to the
		/// parent.</param>
		/// <returns><see cref="System.Guid"/>.  The new <see cref="System.Guid"/> for the 
		/// parent.</returns>
		protected static Guid RestoreParentObjectUID(IDictionary<Guid, Guid> uidMap, UndeleteInfo childUndeleteInfo, BusinessObjectFactory childFactory, string parentColumnName)
		{
			Guid parentUID = (Guid) childUndeleteInfo.ColumnValues[(int) childFactory.mColumnValueIndices[parentColumnName]];

			// This follows the map repeatedly, so chained remappings resolve to the last UID: with
			// A→B and B→C, a parent stored as A comes back as C. A UID with no entry is returned
			// unchanged.
			while (uidMap.ContainsKey(parentUID))
				parentUID = uidMap[parentUID];

			return parentUID;
		}

		/// <summary>
		/// Fires the <see cref="BusinessObjectUidChanged" /> event.
		/// </summary>
		/// <param name="job">
		/// The <see cref="Job" /> the <see cref="BusinessObject" />s belong to.
		/// </param>
		/// <param name="factory">The <see cref="BusinessObjectFactory"/> whose <see cref="BusinessObject"/> was altered.</param>
		/// <param name="oldUID">The old UID.</param>
		/// <param name="newUID">The new UID.</param>
		protected static void OnBusinessObjectUidChanged(Job job, BusinessObjectFactory factory, Guid oldUID, Guid newUID)
		{
			if (BusinessObjectUidChanged != null)
				BusinessObjectUidChanged(job, factory, oldUID, newUID);
		}

		/// <summary>
		/// Gets whether this factory is interested in <see cref="BusinessObject"/>s 
		/// it has cloned during a batch operation.
		/// </summary>
		/// <remarks>
		/// This method is meant to be overridden in derived factories to add functionality later.  
		/// If this property is <b>true</b> the <see cref="OnBusinessObjectCloned"/> event will 
		/// track what objects were cloned.
		/// </remarks>
		/// <value><b>true</b> if the factory is tracking cloned objects; otherwise, <b>false</b>.</value>
		protected internal virtual bool IsTrackingObjectsClonedInBatch
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Handles the final processing of a cloned <see cref="BusinessObject"/>.
		/// </summary>
		/// <param name="original">The original <see cref="BusinessObject"/> that was cloned.</param>
		/// <param name="clone">The resulting clone.</param>
		/// <param name="isOverwrite">If <b>true</b> the object being cloned over has existing 
		/// <see cref="GetObjectsClonedInBatch(Job)"/> data; otherwise <b>false</b>.</param>
		internal void OnBusinessObjectCloned(BusinessObject original, BusinessObject clone, bool isOverwrite)
		{
			if (IsTrackingObjectsClonedInBatch)
			{
				// The map for the destination job may be absent, in which case the clone is not
				// recorded even when tracking is on.
				Dictionary<BusinessObject, BusinessObject> clonesInBatch = GetObjectsClonedInBatch(clone.JobAttachedTo);

				if (clonesInBatch != null)
					clonesInBatch[original] = clone;
			}

			if (this.BusinessObjectsCloned != null)
			{
				BusinessObjectClonedEventArgs bcea = new BusinessObjectClonedEventArgs(original, clone, isOverwrite);

				// During a batch the clone event is cached per job and raised together with the
				// rest later; outside a batch it is raised at once with a single entry.
				if (IsBatchOperationInProgress(clone.JobAttachedTo))
				{
					CacheBusinessObjectClonedEvent(clone.JobAttachedTo, bcea);
				}
				else
				{
					BusinessObjectsClonedEventArgs bsea = new BusinessObjectsClonedEventArgs(clone.JobAttachedTo, this);
					bsea.AddBusinessObjectClonedEventArgs(bcea);

					this.BusinessObjectsCloned(bsea);
				}
			}
		}

		/// <summary>
		/// Adds the <see cref="BusinessObjectClonedEventArgs"/> argument to the 
		/// cache of clone events so that only one final check of the unique constraints 
		/// is performed.
		/// </summary>
		/// <param name="job">The job the events belongs to.</param>
		/// <param name="e">The <see cref="BusinessObjectClonedEventArgs"/> to cache.</param>
		private void CacheBusinessObjectClonedEvent(Job job, BusinessObjectClonedEventArgs e)
		{
			BusinessObjectsClonedEventArgs bsea;

			// The first cached clone event for a job creates that job's collection; later ones are
			// added to it.
			if (mCachedClonedObjects.TryGetValue(job, out bsea) == false)
			{
				bsea = new BusinessObjectsClonedEventArgs(job, this);
				mCachedClonedObjects.Add(job, bsea);
			}

			bsea.AddBusinessObjectClonedEventArgs(e);
		}

		/// <summary>
		/// Raises the clone events that occurred during a batch operation as long as the 
		/// <see cref="BusinessObject"/>s are still in the correct states.
		/// </summary>
		/// <param name="job">The job to raise the events for.</param>
		private void RaiseCachedBusinessObjectClonedEvents(Job job)
		{
			BusinessObjectsClonedEventArgs bsea;

			if (mCachedClonedObjects.TryGetValue(job, out bsea))
			{
				// The cache entry is removed before the event is raised, so clones made by
				// handlers start a new collection instead of joining the one being raised.
				mCachedClonedObjects.Remove(job);

				if (BusinessObjectsCloned != null)
					BusinessObjectsCloned(bsea);
			}
		}

		/// <summary>
		/// Gets the original/clone <see cref="BusinessObject"/>s cached for the destination job.
		/// </summary>
		/// <param name="destinationJob">The destination <see cref="Job"/>.</param>
		/// <returns>A dictionary that maps the original <see cref="BusinessObject"/> to its clone.</returns>
		public Dictionary<BusinessObject, BusinessObject> GetObjectsClonedInBatch(Job destinationJob)
		{
			Dictionary<BusinessObject, BusinessObject> clonedObjectMap;
			// Returns null when nothing is tracked for the job, since TryGetValue leaves the out
			// value null.
			mObjectsClonedInBatch.TryGetValue(destinationJob, out clonedObjectMap);
			return clonedObjectMap;
		}

		/// <summary>
		/// Returns whether this is allowed to return or create a <see cref="BusinessObject"/>
		/// with no related <see cref="PropertiesDialog"/> or <see cref="EditingControl"/> so
		/// <see cref="BusinessObject.BlockEdit"/>, etc. can be called from other ui.
		/// </summary>
		public bool ForceLikeInstance
		{
			get
			{
				return mForceLikeInstance;
			}

			set
			{
				mForceLikeInstance = value;
			}
		}

		/// <summary>
		/// Gets whether copies a <see cref="BusinessObject"/> was copied from when a user
		/// creates a new job from an existing template or checkpoint need to be copied.
		/// </summary>
		/// <remarks>
		/// This defaults to false and is overridden in cases where only some instances of a
		/// <see cref="BusinessObject"/> should be copied (ie Tasks vs. outside vendors)
		/// </remarks>
		public virtual bool IsDataCopiedToNewJobs
		{
			get
			{
				return false;
			}
		}

		#region IMergeableFactory Members

		/// <summary>
		/// Merges the specified job into the library job.
		/// </summary>
		/// <param name="sourceJob"></param>
		/// <param name="destinationJob"></param>
		public virtual void Merge(Job sourceJob, Job destinationJob)
		{
			CloneTo(sourceJob, destinationJob, false, true);
		}

		/// <summary>
		/// Clones all <see cref="BusinessObject"/>s in one job to another, even across
		/// different databases or networks.
		/// </summary>
		/// <param name="sourceJob">The <see cref="Job"/> from which the
		/// <see cref="BusinessObject"/>s will be cloned.</param>
		/// <param name="destinationJob">The <see cref="Job"/> where the
		/// <see cref="BusinessObject"/>s will be cloned to.</param>
		/// <param name="bareBones">True to clone only data that for use as a base job(preserving
		/// IDs of master data and only copying IDs of config data).</param>
		public void CloneTo(Job sourceJob, Job destinationJob, bool bareBones, bool overwrite)
		{
			// In a bare-bones clone, only factories that implement IBareBonesFactory take part.
			// Others return before BeginCloneTo, so no Begin/Finish pair runs for them.
			if (bareBones && !(this is IBareBonesFactory))
				return;

			BeginCloneTo(sourceJob, destinationJob, bareBones, overwrite);

			try
			{
				IEnumerable<BusinessObject> businessObjectsToClone = GetBusinessObjectsToClone(sourceJob, bareBones, overwrite);

				if (businessObjectsToClone != null)
				{
					foreach (BusinessObject businessObject in businessObjectsToClone)
					{
						if (businessObject.IsDeleted)
							continue;

						// Without overwrite, an object is cloned only when the destination job has
						// no like instance of it yet. Deleted source objects are never cloned.
						if (overwrite || businessObject.GetLikeInstance(destinationJob, null) == null)
							businessObject.CloneTo(destinationJob, false);
					}
				}
			}
			finally
			{
				// FinishCloneTo always runs once BeginCloneTo has run, even if a clone throws, so
				// state set up in BeginCloneTo can always be undone there.
				FinishCloneTo(sourceJob, destinationJob, bareBones, overwrite);
			}
		}

		/// <summary>
		/// Called before all <see cref="BusinessObject"/>s are cloned to the destination job, 
		/// provides an opportunity to put the job into a cloning state, to prepare cache, etc.
		/// </summary>
		/// <remarks>
		/// To ensure this is called after all business objects have finished cloning, it can 
		/// only be called from <see cref="CloneTo"/>.
		/// </remarks>
		protected virtual void BeginCloneTo(Job sourceJob, Job destinationJob, bool bareBones, bool overwrite)
		{

		}

		/// <summary>
		/// Called after all <see cref="BusinessObject"/>s are cloned to the destination job, 
		/// provides an opportunity to clean pull the job out of the cloning state, cleanup 
		/// any cached objects used during cloning.
		/// </summary>
		/// <remarks>
		/// To ensure this is called after all business objects have finished cloning, it can 
		/// only be called from <see cref="CloneTo"/> and will always be called after 
		/// <see cref="BeginCloneTo"/> has been invoked there.
		/// </remarks>
		protected virtual void FinishCloneTo(Job sourceJob, Job destinationJob, bool bareBones, bool overwrite)
		{

		}

		/// <summary>
		/// Gets a collection of all <see cref="BusinessObject"/>s that need to be cloned to 
		/// another job (during an initial job creation).
		/// </summary>
		/// <param name="sourceJob">The source job containing the objects that need to be cloned.</param>
		/// <param name="bareBones">True if only config and master data is required.</param>
		/// <param name="overwrite">True if the destination job already has instances that have to be replaced.</param>
		/// <returns>A collection of <see cref="BusinessObject"/>s.</returns>
		protected virtual IEnumerable<BusinessObject> GetBusinessObjectsToClone(Job sourceJob, bool bareBones, bool overwrite)
		{
			// By default every object of the factory in the source job is a candidate; items that
			// are not BusinessObjects are filtered out by OfType.
			return GetBusinessObjects(sourceJob).OfType<BusinessObject>();
		}

		/// <summary>
		/// Gets whether this factory should be skipped when the 
		/// <see cref="LibraryJobMergeController"/> is going to merge in data from a
		/// source job.
		/// </summary>
		/// <param name="includePublishedJobs">Whether to include published jobs in the merge.</param>
		/// <param name="includeFuelCosts">Whether to include fuel cost sheets in the merge.</param>
		/// <returns>True if the factory should be merged while doing a library merge, otherwise false.</returns>
		public virtual bool IsMergeableFactory(bool includePublishedJobs, bool includeFuelCosts)
		{
			// Factories must implement IMergeableFactory and must not be static factories to take
			// part in a library merge.
			return this is IMergeableFactory && !(this is IStaticFactory);
		}

		#endregion

		#endregion

		/// <summary>
		/// An evaluation method for <see cref="BusinessObjectColumnValueCondition"/> which determines whether
		/// the specifed <see cref="OperatorType"/> is valid in the context of this factory and the specified column.
		/// </summary>
		/// <param name="columnName">The name of the column to which the operator will be applied</param>
		/// <param name="operatorType">The type of operator</param>
		/// <returns>true if the operator is valid, otherwise false.</returns>
		public virtual bool IsValidConditionOperator(string columnName, OperatorType operatorType)
		{
			bool isValidOperator = true;

			switch (operatorType)
			{
				case OperatorType.EQUAL:
				case OperatorType.NOT_EQUAL:
				case OperatorType.LIKE:
				case OperatorType.Between:
				case OperatorType.LESS_THAN:
				case OperatorType.LESS_THAN_EQUAL:
				case OperatorType.GREATER_THAN:
				case OperatorType.GREATER_THAN_EQUAL:

					ColumnInfo columnInfo = GetColumnInfo(columnName);
					if (columnInfo != null)
					{
						Type t = columnInfo.mDotNetType;
						// Comparison operators are refused for double, float and Quantity columns.
						// Other operators, and columns this factory does not know, are left valid.
						if (t == typeof(double) ||
							t == typeof(float) ||
							(t != null && typeof(Quantity).IsAssignableFrom(t)))
							isValidOperator = false;
					}
					break;
			}

			// not supported at this time.
			if (operatorType == OperatorType.BLANK)
				isValidOperator = false;

			return isValidOperator;
		}

		/// <summary>
		/// Gets whether the given <see cref="BusinessObject"/> is valid and shown in a view Find 
		/// operator in the current context.
		/// </summary>
		/// <param name="job">The current job the search is being performed on</param>
		/// <param name="bo">The <see cref="BusinessObject"/> to check validity for.</param>
		/// <returns><b>True</b> if the given <see cref="BusinessObject"/> is 
		/// valid, otherwise <b>false</b></returns>
		public virtual bool IsValidInFindMode(Job job, BusinessObject bo)
		{
			return bo != null && !bo.IsDeleted;
		}

		/// <summary>
		/// Gets whether the given factory provides captions to this factory and the column in this factory 
		/// with the caption title.
		/// </summary>
		/// <param name="providerFactory">The <see cref="BusinessObjectFactory"/> for the caption to check for.</param>
		/// <param name="providerColumnName">The column in the caption providing factory for the caption to check for.</param>
		/// <returns>true if the given factory sets a column caption in this factory; false, otherwise.</returns>
		protected virtual bool IsCaptionConsumer(BusinessObjectFactory providerFactory, string providerColumnName)
		{
			// A factory never counts as a caption consumer of itself, and a null provider or
			// column never matches.
			return (providerFactory != null && providerFactory != this) && providerColumnName != null && mCaptionConsumerColumnNames.ContainsKey(providerFactory) && mCaptionConsumerColumnNames[providerFactory].ContainsKey(providerColumnName);
		}

		/// <summary>
		/// Reloads all of the caption information in this factory.
		/// </summary>
		public void ReloadCaptions()
		{
			ReloadCaptions(null, null);
		}

		/// <summary>
		/// Given the isolated meaning to the specified column in this factory, it is determined whether 
		/// the caption that defines the meaning should be customized.
		/// </summary>
		/// <param name="columnName">The name of the column in this factory that needs its meaning defined.</param>
		/// <param name="errorMessage">The error message that should be shown to a user if the <see cref="Caption"/> of the specified column
		/// should not be customized.</param>
		/// <returns>true if the caption can have its meaning customized; false otherwise.</returns>
		public virtual bool CanCustomizeCaption(string columnName, out string errorMessage)
		{
			errorMessage = null;
			ColumnInfo columnInfo = GetColumnInfo(columnName);
			// Captions that are dynamic or supplied by another factory cannot be customized here.
			// When the providing factory has a register dialog, the message also names that
			// dialog.
			if (columnInfo == null || columnInfo.IsCaptionDynamic || columnInfo.CaptionFactory != null)
			{
				errorMessage = UIContent.CustomizeColumnsCannotDirectlyCustomize;
				if (columnInfo != null && columnInfo.CaptionFactory != null)
				{
					Type dialogType = columnInfo.CaptionFactory.GetRegisterDialogType();
					if (dialogType != null)
					{
						errorMessage += "\n\n";
						errorMessage += string.Format(UIContent.BusinessObjectFactoryErrorCustomizeCaption, CaptionController.GetFormCaption(dialogType));
					}
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reloads the given caption information in a factory.
		/// </summary>
		/// <param name="providerFactory">The <see cref="BusinessObjectFactory"/> from this factory
		/// from which the caption is redefined and needs to be reloaded in this factory.</param>
		/// <param name="specificColumnName">The name of the column in the given factory for
		/// which the caption is being reloaded.</param>
		public virtual void ReloadCaptions(BusinessObjectFactory providerFactory, string specificColumnName)
		{
			string specificLocalColumnName = null;

			// A null column name reloads every caption. A named column is first mapped to the
			// local column name when this factory takes that caption from the provider.
			if (specificColumnName == null)
			{
				foreach (ColumnInfo columnInfo in ColumnInfos)
				{
					// This will force a reload of only those captions that were calculated
					columnInfo.ReloadCaption();
				}
			}
			else
			{
				// check if the specific caption provider is also consuming captions from this factory
				if (providerFactory != null && providerFactory != this)
					specificLocalColumnName = GetCaptionConsumerColumnName(providerFactory, specificColumnName);

				// if this column name was consumed from the provider, use the local column name.
				if (specificLocalColumnName == null)
					specificLocalColumnName = specificColumnName;

				// This will force a reload only if we calculated this one
				ColumnInfo ci = GetColumnInfo(specificLocalColumnName);

				if (ci != null)
					ci.ReloadCaption();
			}

			// if we are the first level in the recursion, we have to inform all dependents
			if (providerFactory == null)
			{
				foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
				{
					if (factory != this && factory.IsCaptionConsumer(this, specificColumnName))
					{
						// this factory is using the caption we need to repost in this factory
						factory.ReloadCaptions(this, specificColumnName);
					}
				}
			}

			// Reload any controls that may be using the captions
			foreach (ArrayList controls in mUpdateables.Values)
			{
				foreach (IUpdateable control in controls)
				{
					if (control is GridControlEx)
					// Grid controls need to have their CurrentView properties nulled out
					// before calling ReloadCaptions
					{
						// Grid controls are reloaded through a BeginInvoke on the GUI thread,
						// because this method can run off that thread. Other updateable controls
						// are not reloaded here.
						GuiThreadInvoker.BeginInvoke(mReloadCaptionsEventHandler, (GridControlEx)control, specificLocalColumnName);
					}
				}
			}
		}
	}
}
