using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.BidBuild.Client;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Client;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The part of the factory that the other files of <see cref="BusinessObjectFactory"/> rely on:
	/// its state, the nested command and flag types, the hooks the factories override, the static
	/// request helpers, the column change path and the SQL save path.
	/// </summary>
	public abstract partial class BusinessObjectFactory
	{
		#region Constants

		/// <summary>Every factory table has this key column.</summary>
		public string KeyColumnName
		{
			get { return "UID"; }
		}

		/// <summary>Every factory table has this column, raised on each save.</summary>
		public string SaveIdColumnName
		{
			get { return "SaveID"; }
		}

		/// <summary>Separates the fields of a formatted log entry.</summary>
		public const string PropertyDelimiter = "{|}";

		/// <summary>Stands for an empty field of a formatted log entry.</summary>
		public const string PropertyMemberNotFound = "{?}";

		/// <summary>The length of a Notes column.</summary>
		public const int NotesLength = 4000;

		/// <summary>
		/// The Name a new object is created with when the user names it later (in its record
		/// dialog): empty, as the other callers of the same creation pass it.
		/// </summary>
		public const string NamePropertyValue = "";

		/// <summary>Suffix of the report column that shows a foreign key as text.</summary>
		public const string ReportDataTableForeignKeyDisplayColumnSuffix = "_Display";

		#endregion

		#region Nested types

		/// <summary>
		/// What an insert, paste or drop does. Several flags may be combined.
		/// </summary>
		[Flags]
		public enum InsertActionFlags : long
		{
			None = 0,
			Copy = 1L << 0,
			Move = 1L << 1,
			Link = 1L << 2,
			Insert = 1L << 3,
			Cut = 1L << 4,
			Paste = 1L << 5,
			Replace = 1L << 6,
			InsertReference = 1L << 7,
			InsertInPlace = 1L << 8,
			InsertCopy = 1L << 9,
			InsertBefore = 1L << 10,
			InsertUnderParent = 1L << 11,
			AddSibling = 1L << 12,
			Sibling = 1L << 13,
			CreateFromParent = 1L << 14,
			IfRequired = 1L << 15,
			RequiredAction = 1L << 16,
			MoveRequired = 1L << 17,
			CopyRequired = 1L << 18,
			NoActionRequired = 1L << 19,
			MoveBusinessObjects = 1L << 20,
			CloneBusinessObjects = 1L << 21,
			InsertWithDependentData = 1L << 22,
			IncludeChildren = 1L << 23,
			NoSubordinates = 1L << 24,
			Clone = 1L << 25,
			CloneSource = 1L << 26,
			ModeL = 1L << 27,
			IsMove = 1L << 28,
			Import = 1L << 29,
			EmployResourceAndAssembly = 1L << 30,
			Edit = 1L << 31,
			AddExisting = 1L << 32,
			Default = 1L << 33,
		}

		/// <summary>
		/// A parameter type no argument converts to by accident: it separates the
		/// <see cref="RequestWork(Job[], object, string, bool, bool, string, ImpossibleType, object[])"/>
		/// form that takes a task name from the forms whose arguments follow at once.
		/// </summary>
		public sealed class ImpossibleType
		{
			public static readonly ImpossibleType Instance = new ImpossibleType();

			private ImpossibleType()
			{
			}
		}

		/// <summary>
		/// Finds an existing object: by the column values it holds, or by its own lookup.
		/// </summary>
		public class GetBusinessObjectCommand
		{
			protected Hashtable mColumnValues = new Hashtable();

			public Hashtable ColumnValues
			{
				get { return mColumnValues; }
			}

			/// <summary>
			/// Returns the object when the command can find it itself; null lets the factory
			/// search by <see cref="ColumnValues"/>.
			/// </summary>
			public virtual BusinessObject GetBusinessObject(Job job)
			{
				return null;
			}
		}

		/// <summary>
		/// Creates a new object, unless an existing one is found first.
		/// </summary>
		public abstract class CreateBusinessObjectCommand
		{
			public abstract BusinessObject NewBusinessObject(BusinessObjectFactory factory);

			/// <summary>
			/// true to create a new object without looking for an existing one.
			/// </summary>
			public virtual bool IsAlwaysCreateNew
			{
				get { return false; }
			}

			/// <summary>
			/// The message of the error raised when the object exists already; null returns the
			/// existing object instead.
			/// </summary>
			public virtual string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				return string.Format("{0} '{1}' already exists.", businessObject.Factory.HumanReadableName, businessObject.ReadableName);
			}
		}

		public delegate void BusinessObjectsUpdatedEventHandler(BusinessObjectsUpdatedEventArgs args);
		public delegate void BusinessObjectsDeletedEventHandler(BusinessObjectsDeletedEventArgs args);
		public delegate void BusinessObjectsCreatedEventHandler(BusinessObjectsCreatedEventArgs args);
		public delegate void BusinessObjectsChangedEventHandler(BusinessObjectsChangedEventArgs args);
		public delegate void BusinessObjectsClonedEventHandler(BusinessObjectsClonedEventArgs args);
		public delegate void BusinessObjectsVerifyCanBeDeletedEventHandler(BusinessObjectsVerifyCanBeDeletedEventArgs args);
		public delegate void BusinessObjectUidChangedHandler(Job job, BusinessObjectFactory factory, Guid oldUID, Guid newUID);
		public delegate void IsUsedInBudgetEventHandler(IsUsedInBudgetEventArgs args);
		public delegate void PreProcessDataColumnChangesEventHandler(Job job, string columnName, ArrayList columnChangeInfos, CancelEventArgs e);
		public delegate void BatchOperationStartingHandler(Job job, BusinessObjectFactory factory);
		public delegate void BatchOperationFinishedHandler(Job job, BusinessObjectFactory factory);
		public delegate void UndoCustomWorkRequestEventHandler(Job job, Guid originatingRequestID, IRequest undoRequest);
		public delegate void UndoCustomColumnChangeEventHandler(Job job, Guid originatingRequestID, Guid businessObjectUID, string columnName, object oldValue, object newProposedValue);
		protected delegate void ProcessDataColumnEventListHandler();
		protected delegate void ReloadCaptionsEventHandler(GridControlEx grid, string specificColumnName);

		#endregion

		#region Fields

		public static readonly ArrayList mEmptyArrayList = new ArrayList();
		protected static readonly string[] mEmptyStringArray = new string[0];

		/// <summary>Stands for null in the fast lookup caches, whose keys cannot be null.</summary>
		protected static readonly object mNullObject = new object();

		private static bool mSuppressColumnChangeValidationDisplay;
		private static ValidationResult mColumnChangeValidationResult = new ValidationResult();
		private static bool mIsInsertingMultiRowBlock;

		private static readonly Dictionary<string, Dictionary<string, DataTable>> mReportTables = new Dictionary<string, Dictionary<string, DataTable>>();
		private static DataTable mSysColumnsTable;
		private static DataTable mSysObjectsTable;
		private static readonly Hashtable mUpgradeUmRows = new Hashtable();

		protected internal string mTableName;
		private string mBaseTableName;
		private string mHumanReadableName;
		private string mSelectCommandText;
		private string mInsertCommandText;
		protected string mUpdateCommandText;
		private string mDeleteCommandText;

		private BusinessObject mPrototypeInstance;
		private Type mBusinessObjectType;
		private PropertyDescriptorCollection mPropertyDescriptorCollection;
		private BusinessObjectFactoryActionConsumer mActionConsumer;
		private ProcessDataColumnEventListHandler mProcessDataColumnEventListHandler;
		private ReloadCaptionsEventHandler mReloadCaptionsEventHandler;

		public string[] mColumnValueNames;
		public FastBusinessObjectFieldComparer mUidComparer;
		internal FastBusinessObjectFieldComparer<BusinessObject> mTypedUidComparer;

		private ColumnInfo[] mUniqueColumnInfos;
		private ColumnInfo[] mNonNullColumnInfos;
		private ColumnInfo[] mNonCloneableColumnInfos;
		private ColumnInfo[] mDateTimeColumnInfos;
		private ColumnInfo[] mDatabaseCommandColumnInfos;
		private ColumnInfo[] mNonDatabaseCommandColumnInfos;
		private ColumnInfo[] mUnitOfMeasureDependentColumnInfos;
		private ColumnInfo[] mCurrencyDependentColumnInfos;
		private ColumnInfo[] mViewDependentColumnInfos;
		internal ColumnInfo[] mMultiColumnUniqueFieldColumnInfos;
		private ColumnInfo[] mColumnInfosArray;
		private int[] mViewDependentColumnIndices;
		protected string[] mColumnNames;

		protected internal ColumnInfo mUnitOfMeasureColumnInfo;
		protected internal ColumnInfo mCurrencyColumnInfo;
		private ColumnInfo mUniqueDescriptorColumnInfo;
		private ColumnInfo mMainRelationColumn;
		private BusinessObjectFactory mMainChildFactory;
		private bool mIsUnitOfMeasureAware;
		private bool mIsCurrencyAware;
		private bool mHasDeltaObjects;
		private bool mHasSearchedForUniqueDescriptorColumn;
		private bool mHasSearchedForMainRelationColumn;
		private bool mHasSearchedForMainChildFactory;
		private bool mForceLikeInstance;
		private bool mIsRaiseCachedEventsDisabled;
		private bool mIsProcessDataColumnEventListInvoked;

		private ArrayList mHumanReadableColumns;
		private ArrayList mHumanReadableColumnNames;
		private ArrayList mChildFactoriesWithMeHumanReadable;
		private ArrayList mRelationColumns;
		protected internal ArrayList mDefaultParentBusinessObjects;
		private string mColumnNameToDisplay;
		private string mDefaultSearchColumnName;
		private Dictionary<BusinessObjectFactory, Dictionary<string, string>> mCaptionConsumerColumnNames;

		private Guid mCurrentCreatedObjectRequestID;
		private List<BusinessObject> mCurrentCreatedObjects;
		private IRequest mCurrentUndoColumnChangeRequest;

		// Upgrade state of this factory's table, see UpgradeTable.
		private bool mAddedTable;
		private ArrayList mCheckedColumnNames;

		#endregion

		#region Events

		public event BusinessObjectsUpdatedEventHandler BusinessObjectsUpdated;
		public event BusinessObjectsDeletedEventHandler BusinessObjectsDeleted;
		public event BusinessObjectsCreatedEventHandler BusinessObjectsCreated;
		public event BusinessObjectsClonedEventHandler BusinessObjectsCloned;
		public event BusinessObjectsVerifyCanBeDeletedEventHandler BusinessObjectsVerifyCanBeDeleted;
		public event EventHandler<BusinessObjectCanBeDeletedEventArgs> BusinessObjectCanBeDeleted;
		public event EventHandler<BusinessObjectCreatedEventArgs> BusinessObjectCreated;
		public event BatchOperationStartingHandler BatchOperationStarting;
		public event BatchOperationFinishedHandler BatchOperationFinished;
		public event UndoCustomWorkRequestEventHandler UndoCustomWorkRequest;
		public event UndoCustomColumnChangeEventHandler UndoCustomColumnChange;

		/// <summary>Raised before a column change is sent; a handler may cancel it.</summary>
		public event PreProcessDataColumnChangesEventHandler PreProcessDataColumnChanges;

		/// <summary>Asks the budget factories whether an object (a currency, a unit) is used in a budget.</summary>
		public static event IsUsedInBudgetEventHandler IsUsedInBudget;

		/// <summary>Raised when an object gets a new UID (for example after a merge).</summary>
		public static event BusinessObjectUidChangedHandler BusinessObjectUidChanged;

		#endregion

		#region Creation hooks

		/// <summary>Builds an object of this factory from stored column values.</summary>
		protected abstract BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues);

		/// <summary>Builds a new object with default values.</summary>
		protected abstract BusinessObject CreateDefaultBusinessObject(Job job);

		#endregion

		#region Job hooks

		/// <summary>
		/// Whether the factory's table is part of the given job. Job tables live in the job
		/// databases; factories of the BidMaster database override this.
		/// </summary>
		public virtual bool IsActive(Job job)
		{
			return !job.IsBidMaster;
		}

		/// <summary>Whether the factory's table is created and upgraded in the given job.</summary>
		public virtual bool CanUpgrade(Job job)
		{
			return IsActive(job);
		}

		/// <summary>Whether the factory's objects are saved with the given job.</summary>
		public virtual bool CanSave(Job job)
		{
			return IsActive(job);
		}

		/// <summary>Whether the stored state of this factory may be cached by the client.</summary>
		protected internal virtual bool IsJobStateCachingAllowed
		{
			get { return true; }
		}

		/// <summary>Called after all the objects of a job are loaded.</summary>
		public virtual void PostJobLoaded(Job job)
		{
		}

		/// <summary>Called when the job is ready for use.</summary>
		public virtual void HandleJobReady(Job job)
		{
		}

		/// <summary>
		/// Called when the job is asked whether it is dirty; returns the dirty state with this
		/// factory's view of the job added to the state the earlier factories gave.
		/// </summary>
		public virtual bool HandleJobIsDirty(JobIsDirtyEventArgs args)
		{
			return args.IsDirty;
		}

		/// <summary>Called after every factory has handled <see cref="HandleJobReady"/>.</summary>
		public virtual void HandlePostJobReady(Job job)
		{
		}

		/// <summary>Called when the job closes; drops the job's objects and its tables.</summary>
		public virtual void HandleJobClosing(Job job)
		{
			if (!mInstances.ContainsKey(job))
				return;

			UnregisterAllBusinessObjectInstances(job, true);

			mInstances.Remove(job);
			foreach (string fastColumnName in mFastLookupColumnNames)
				((Hashtable)mFastInstances[fastColumnName]).Remove(job);
			mUpdateables.Remove(job);
			mDeletedBusinessObjectUids.Remove(job);
		}

		/// <summary>
		/// Creates the tables the factory keeps per job (instances, fast lookups, updateable
		/// controls) for a job that is being loaded.
		/// </summary>
		internal void PrepareJob(Job job)
		{
			if (!mInstances.ContainsKey(job))
				mInstances[job] = new Hashtable();

			foreach (string fastColumnName in mFastLookupColumnNames)
			{
				Hashtable fastInstances = (Hashtable)mFastInstances[fastColumnName];
				if (!fastInstances.ContainsKey(job))
					fastInstances[job] = new Hashtable();
			}

			if (!mUpdateables.ContainsKey(job))
				mUpdateables[job] = new ArrayList();
		}

		/// <summary>
		/// Creates the objects of a job from its stored rows in one pass: they are built without
		/// registering one by one, keep the state the rows carry (added or changed and not yet
		/// saved) and are then registered together.
		/// </summary>
		internal void LoadBusinessObjects(Job job, ArrayList dataStates)
		{
			PrepareJob(job);

			List<BusinessObject> objects = new List<BusinessObject>(dataStates.Count);

			IsLoadingBusinessObjects = true;
			try
			{
				foreach (BusinessObjectDataState dataState in dataStates)
				{
					BusinessObject businessObject = CreateExistingBusinessObject(job, dataState.ColumnValues);

					if (businessObject == null)
						continue;

					if (dataState.RecordState != BusinessObjectState.Unchanged)
						businessObject.SetRecordState(dataState.RecordState, dataState.ColumnStates);

					objects.Add(businessObject);
				}
			}
			finally
			{
				IsLoadingBusinessObjects = false;
			}

			RegisterNewBusinessObjects(job, objects);
		}

		/// <summary>Called when the job is ready, to clear the changes made while loading.</summary>
		public virtual void AcceptChangesOnJobReady(Job job)
		{
		}

		/// <summary>Called before the objects of a job are saved.</summary>
		public virtual void PrepareToSave(Job job)
		{
		}

		/// <summary>Loads the objects of a job from its stored state.</summary>
		protected internal virtual void HandleJobLoadedEx(Job job, CompleteJobState jobState)
		{
		}

		/// <summary>Whether currency-dependent columns are converted when an exchange rate changes.</summary>
		public virtual bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
		{
			get { return IsCurrencyAware; }
		}

		/// <summary>Whether currency-dependent columns are refreshed when an exchange rate changes.</summary>
		public virtual bool CanRefreshCurrencyDependentColumnValuesWhenRateChanges
		{
			get { return IsCurrencyAware; }
		}

		/// <summary>Called before the values of a job are converted to changed exchange rates.</summary>
		public virtual void PreCurrencyExchangeRateUpdated(Job job)
		{
		}

		/// <summary>Called for each currency whose exchange rate changed, after the conversion.</summary>
		public virtual void PostCurrencyExchangeRateUpdated(Job job, Guid currencyUid)
		{
		}

		/// <summary>Called once after the values of a job were converted to changed exchange rates.</summary>
		public virtual void PostCurrencyExchangeRateUpdated(Job job)
		{
		}

		/// <summary>Lets a factory set up a view (filter, columns) that shows business objects.</summary>
		public virtual void HandleBusinessObjectViewCreated(IHDObjectView view)
		{
		}

		/// <summary>Lets a factory adjust the conversion factors used in a unit conversion.</summary>
		protected virtual Hashtable ModifyConversionFactors(Job job, Hashtable factors)
		{
			return factors;
		}

		/// <summary>Whether this factory's objects can have attachments.</summary>
		public virtual bool CanHaveAttachments
		{
			get { return false; }
		}

		/// <summary>Whether dragging an object onto another moves it by default.</summary>
		public virtual bool IsDefaultDragMove(BusinessObject source, BusinessObject dest)
		{
			return source != null && source.IsDefaultDragMove;
		}

		public bool IsLockedFactory
		{
			get { return this is ILockedFactory; }
		}

		public bool IsCloudLockedFactory
		{
			get { return this is ICloudLockedFactory && AppConfiguration.Instance.IsCloudDeployment; }
		}

		public bool IsCloudObsoleteFactory
		{
			get { return this is ICloudObsoleteFactory && AppConfiguration.Instance.IsCloudDeployment; }
		}

		#endregion

		#region IComparable, ICaptionProvider

		/// <summary>Factories sort by the name shown to the user.</summary>
		public int CompareTo(object obj)
		{
			BusinessObjectFactory other = obj as BusinessObjectFactory;

			return other == null ? 1 : string.Compare(HumanReadableName, other.HumanReadableName, StringComparison.CurrentCulture);
		}

		public string GetFieldCaption(string fieldName)
		{
			return GetCaption(fieldName);
		}

		#endregion

		#region Columns

		internal bool ColumnExists(string columnName)
		{
			return mColumnValueIndices.ContainsKey(columnName);
		}

		public int GetNumberOfColumns()
		{
			return mColumnValueIndices.Count;
		}

		/// <summary>
		/// Objects are read and changed on the business object thread only; a failed thread
		/// leaves no consistent state to read.
		/// </summary>
		protected void CheckLoading()
		{
			CheckBusinessObjectThreadState();
		}

		/// <summary>
		/// Checks a value typed for a column with predefined values; returns an error message or
		/// null. A value that matches a predefined value in another case takes its spelling.
		/// </summary>
		public string ValidatePredefinedValue(string columnName, ref object value)
		{
			object[] predefinedValues = GetPredefinedValues(columnName);

			if (predefinedValues == null || predefinedValues.Length == 0 || value == null || value is DBNull)
				return null;

			string text = value.ToString();
			foreach (object predefinedValue in predefinedValues)
			{
				if (predefinedValue != null && string.Equals(predefinedValue.ToString(), text, StringComparison.CurrentCultureIgnoreCase))
				{
					value = predefinedValue;
					return null;
				}
			}

			return string.Format("'{0}' is not a valid value for {1}.", text, GetCaption(columnName));
		}

		/// <summary>
		/// Name of the relation between a parent and a child factory on the given column.
		/// </summary>
		public static string BuildDataRelationName(BusinessObjectFactory parentFactory, BusinessObjectFactory childFactory, string childColumnName)
		{
			return parentFactory.TableName + "_" + childFactory.TableName + "_" + childColumnName;
		}

		/// <summary>Replaces NaN and infinities with 0.</summary>
		public virtual double GetGoodValue(double value)
		{
			return GetGoodValue(value, 0.0);
		}

		/// <summary>Replaces NaN and infinities with the alternate value.</summary>
		public virtual double GetGoodValue(double value, double alternate)
		{
			return IsBadValue(value) ? alternate : value;
		}

		public virtual Quantity GetGoodValue(Quantity quantity)
		{
			return quantity == null || !IsBadValue(quantity.StoredValue) ? quantity : new Quantity(quantity.ParentObject, 0.0, ViewDependentValueType.Stored);
		}

		public virtual UnitQuantity GetGoodValue(UnitQuantity unitQuantity)
		{
			return unitQuantity == null || !IsBadValue(unitQuantity.StoredValue) ? unitQuantity : new UnitQuantity(unitQuantity.ParentObject, 0.0, ViewDependentValueType.Stored);
		}

		public virtual bool IsBadValue(double value)
		{
			return double.IsNaN(value) || double.IsInfinity(value);
		}

		/// <summary>
		/// Checks a value against the column's predefined values; an error goes into the
		/// validation result. Factories add their own rules.
		/// </summary>
		protected internal virtual bool ValidatePredefinedValue(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			string errorMessage = ValidatePredefinedValue(columnName, ref proposedValue);

			if (errorMessage == null)
				return true;

			validationResult.AddError(errorMessage);
			return false;
		}

		/// <summary>Whether attachments may be kept in the job folders.</summary>
		public static bool GetAttachmentsEnabled()
		{
			return mServerProxy.GetAttachmentsEnabled();
		}

		/// <summary>The folder under which the job folders of attachments are kept.</summary>
		public static AttachmentsRootFolder GetAttachmentsPath()
		{
			string path = mServerProxy.GetAttachmentsPath();

			return string.IsNullOrEmpty(path) ? null : AttachmentsRootFolder.Create(path);
		}

		#endregion

		#region Request context

		public static IBidBuildServerProxy ServerProxy
		{
			get { return BusinessObjectRequestManager.ServerProxy; }
		}

		/// <summary>
		/// Starts this process as a client of the server: creates the server proxy of the deployment
		/// mode (standalone: the server runs in this process on the local database; network: the
		/// BID-BUILD server at the configured host and port), starts the business object thread
		/// and registers it, with the given consumers, on the proxy.
		/// </summary>
		public static void InitializeClient(IRequestConsumer[] consumers, ExceptionEventHandler boThreadTerminatedHandler)
		{
			BusinessObjectRequestProcessor.Initialize(boThreadTerminatedHandler);

			bool isNetworkDeployment = AppConfiguration.Instance.IsNetworkDeployment;
			IBidBuildServerProxy serverProxy;
			if (isNetworkDeployment)
			{
				serverProxy = new NetworkBidBuildServerProxy(new ConnectionString(AppConfiguration.Instance.BidServerHost,
					int.Parse(AppConfiguration.Instance.BidServerPort)), () => UIHelper.IsUserInteractionAllowed, Job.LibraryJobCode);
			}
			else
			{
				serverProxy = new StandaloneBidBuildServerProxy(BidMaster.StaticUID, jobUid => new StoredJobStateManager(jobUid));
			}

			BusinessObjectRequestManager.Initialize(serverProxy);

			List<IRequestConsumer> allConsumers = new List<IRequestConsumer>();
			allConsumers.Add(BusinessObjectRequestProcessor.Instance);
			if (consumers != null)
				allConsumers.AddRange(consumers);
			serverProxy.RegisterConsumers(allConsumers.ToArray());

			// The standalone proxy gives itself to DataAccessManager (DatabaseServer.Initialize); the
			// network proxy's database check is a request to the server, answered once the
			// consumers are registered.
			if (isNetworkDeployment)
				DataAccessManager.Initialize(serverProxy);
		}

		/// <summary>
		/// Ends this process's connection to the server (the data-provider service's stop); nothing
		/// to do when no proxy was made.
		/// </summary>
		public static void DisconnectFromServer()
		{
			if (ServerProxy != null)
				ServerProxy.Shutdown(0);
		}

		private static IBidBuildServerProxy mServerProxy
		{
			get { return BusinessObjectRequestManager.ServerProxy; }
		}

		/// <summary>Whether this process is the server of a network deployment.</summary>
		public static bool IsServer
		{
			get { return NetApiWrapper.CheckIsServer(); }
		}

		public static IRequest CurrentRequest
		{
			get { return BusinessObjectRequestProcessor.CurrentRequest; }
		}

		public static IBusinessObjectRequestData CurrentBusinessRequest
		{
			get { return BusinessObjectRequestProcessor.CurrentRequestData; }
		}

		public static ColumnChangeRequest CurrentColumnChangeRequest
		{
			get { return BusinessObjectRequestProcessor.CurrentColumnChangeRequest; }
		}

		public static BusinessObjectWorkRequest CurrentWorkRequest
		{
			get { return BusinessObjectRequestProcessor.CurrentWorkRequest; }
		}

		public static UnitOfMeasureViewMode CurrentViewMode
		{
			get { return BusinessObjectRequestProcessor.CurrentViewMode; }
		}

		public static string GetDisplayCurrencyName(Job job)
		{
			return BusinessObjectRequestProcessor.GetDisplayCurrencyName(job.Code);
		}

		public string GetDisplayCurrencyName(string jobCode)
		{
			return BusinessObjectRequestProcessor.GetDisplayCurrencyName(jobCode);
		}

		public static bool IsLoggingRequests
		{
			get { return IsLoggingEnabled("LogRequests"); }
		}

		/// <summary>Whether the logging option of the given key is on at the server.</summary>
		public static bool IsLoggingEnabled(string key)
		{
			return mServerProxy != null && mServerProxy.IsLoggingEnabled(key);
		}

		/// <summary>
		/// The answer given for the response code during the column change being processed, or
		/// null.
		/// </summary>
		public static object GetUserResponse(object responseCode)
		{
			ColumnChangeRequest request = CurrentColumnChangeRequest;

			if (request == null || request.mUserResponses == null)
				return null;

			return request.mUserResponses[responseCode];
		}

		/// <summary>
		/// Asks, before a column change is sent, the questions whose answers the change needs.
		/// </summary>
		internal void GetUserResponses(ColumnChangeRequest request)
		{
			GetUserResponsesEx(request);
		}

		protected virtual void GetUserResponsesEx(ColumnChangeRequest request)
		{
		}

		public static void CompletePendingRequests()
		{
			BusinessObjectRequestManager.CompletePendingRequests();
		}

		private static readonly object mBusinessObjectThreadLock = new object();

		/// <summary>Keeps the business object thread from taking a request until unlocked.</summary>
		public static void LockBusinessObjectThread()
		{
			System.Threading.Monitor.Enter(mBusinessObjectThreadLock);
		}

		public static void UnlockBusinessObjectThread()
		{
			System.Threading.Monitor.Exit(mBusinessObjectThreadLock);
		}

		/// <summary>
		/// The exception for a call made on the wrong thread or in a wrong state, with what it
		/// was about.
		/// </summary>
		public static Exception CreateBOThreadException(string message, Job job, BusinessObjectFactory factory, BusinessObject businessObject)
		{
			StringBuilder text = new StringBuilder(message);

			if (job != null)
				text.AppendFormat(" Job: {0}.", job.Code);
			if (factory != null)
				text.AppendFormat(" Table: {0}.", factory.TableName);
			if (businessObject != null)
				text.AppendFormat(" Object: {0}.", businessObject.UID);

			return new ApplicationException(text.ToString());
		}

		#endregion

		#region Work requests

		/// <summary>Sends a work request without a task name.</summary>
		public static object RequestWork(Job[] jobs, object instanceOrType, string methodName, bool block, bool isLocalWork, params object[] args)
		{
			return RequestWork(jobs, instanceOrType, methodName, block, isLocalWork, null, ImpossibleType.Instance, args);
		}

		/// <summary>Sends a work request with a task name and the arguments in an array.</summary>
		public static object RequestWork(Job[] jobs, object instanceOrType, string methodName, bool block, bool isLocalWork, string taskName, object[] args)
		{
			return RequestWork(jobs, instanceOrType, methodName, block, isLocalWork, taskName, ImpossibleType.Instance, args);
		}

		/// <summary>Sends a work request with a task name, for a method that takes no arguments.</summary>
		public static object RequestWork(Job[] jobs, object instanceOrType, string methodName, bool block, bool isLocalWork, string taskName)
		{
			return RequestWork(jobs, instanceOrType, methodName, block, isLocalWork, taskName, ImpossibleType.Instance);
		}

		/// <summary>Sends a work request through the server.</summary>
		public static object RequestWork(Job[] jobs, object instanceOrType, string methodName, bool block, params object[] args)
		{
			return RequestWork(jobs, instanceOrType, methodName, block, false, null, ImpossibleType.Instance, args);
		}

		/// <summary>Sends a work request for one job through the server.</summary>
		public static object RequestWork(Job job, object instanceOrType, string methodName, bool block, params object[] args)
		{
			return RequestWork(new Job[] { job }, instanceOrType, methodName, block, false, null, ImpossibleType.Instance, args);
		}

		/// <summary>Creates a work request for one job without sending it.</summary>
		public static IRequest GetWorkRequest(Job job, object instance, string memberName, bool isProperty, bool block, bool isLocalWork, bool useServerTime, string taskName, object unused, params object[] args)
		{
			return GetWorkRequest(new Job[] { job }, instance, memberName, isProperty, block, isLocalWork, useServerTime, taskName, unused, args);
		}

		/// <summary>Creates a work request for a method without arguments.</summary>
		public static IRequest GetWorkRequest(Job[] jobs, object instance, string memberName, bool isProperty, bool block, bool isLocalWork, bool useServerTime, string taskName, object unused)
		{
			return GetWorkRequest(jobs, instance, memberName, isProperty, block, isLocalWork, useServerTime, taskName, unused, new object[0]);
		}

		/// <summary>Creates new objects with default values under the given parents.</summary>
		public List<BusinessObject> InsertNewObjects(Job job, ArrayList defaultParents)
		{
			return InsertNewObjects(job, defaultParents, null, null);
		}

		/// <summary>Sets a property through a work request; returns the undo request.</summary>
		public static IRequest RequestWorkOnProperty(Job[] jobs, object instance, string propertyName, bool block, bool isLocalWork, object newValue)
		{
			if (block)
			{
				if (isLocalWork)
					return BusinessObjectRequestManager.RequestLocalWorkOnProperty(jobs, false, instance, propertyName, newValue);

				return BusinessObjectRequestManager.RequestWorkOnProperty(jobs, instance, propertyName, newValue);
			}

			if (isLocalWork)
				return BusinessObjectRequestManager.BeginRequestLocalWorkOnProperty(jobs, false, instance, propertyName, newValue, null, null);

			return BusinessObjectRequestManager.BeginRequestWorkOnProperty(jobs, instance, propertyName, newValue, null, null);
		}

		public static IRequest RequestWorkOnProperty(Job[] jobs, object instance, string propertyName, bool block, object newValue)
		{
			return RequestWorkOnProperty(jobs, instance, propertyName, block, false, newValue);
		}

		public static IRequest RequestWorkOnProperty(Job job, object instance, string propertyName, bool block, object newValue)
		{
			return RequestWorkOnProperty(new Job[] { job }, instance, propertyName, block, false, newValue);
		}

		/// <summary>Sends a column change of one column of the given objects.</summary>
		protected IRequest RequestColumnChange(Job job, InputSource inputSource, string columnName, int columnIndex, ArrayList columnChangeInfos, bool block, IRequest sourceRequest)
		{
			IRequest undoRequest = BusinessObjectRequestManager.RequestColumnChange(job, this, inputSource, columnName, columnIndex, columnChangeInfos, sourceRequest);

			if (block && !IsBusinessObjectThread)
				CompletePendingRequests();

			return undoRequest;
		}

		/// <summary>
		/// Sends a column change request made earlier (an undo or redo kept by the undo
		/// controller); returns the request that reverses it.
		/// </summary>
		public IRequest RequestColumnChange(IRequest request, bool block)
		{
			IRequest undoRequest = BusinessObjectRequestManager.CreateColumnChangeUndoRequest(request);
			BusinessObjectRequestManager.SendRequestCommon(request, null, null);

			if (block && !IsBusinessObjectThread)
				CompletePendingRequests();

			return undoRequest;
		}

		/// <summary>
		/// The directory account of the user running the program (role based security needs one
		/// that is not a local account). With showErrors a failure is shown to the user; the
		/// exception is passed on either way.
		/// </summary>
		public static DirectoryEntryInfo Authenticate(System.Windows.Forms.IWin32Window owner, bool showErrors)
		{
			try
			{
				return DirectoryEntryInfo.GetCurrentUser();
			}
			catch (Exception ex)
			{
				if (showErrors)
					ErrorHandler.Instance.ShowError(ex.Message);
				throw;
			}
		}

		/// <summary>Records who changed the given objects and when (reached by name as work).</summary>
		public void UpdateSecurityFields(Job job, ArrayList businessObjects, string userName, DateTime time)
		{
			foreach (BusinessObject businessObject in businessObjects)
				businessObject.UpdateSecurityFields(userName, time);
		}

		/// <summary>Tells the undo controllers of a change that undoes itself by a work request.</summary>
		public void OnUndoCustomWorkRequest(Job job, Guid originatingRequestID, IRequest undoRequest)
		{
			UndoCustomWorkRequestEventHandler handler = UndoCustomWorkRequest;

			if (handler != null)
				handler(job, originatingRequestID, undoRequest);
		}

		/// <summary>Tells the undo controllers of a column change made inside another change.</summary>
		public void OnUndoCustomColumnChangeRequest(Job job, Guid originatingRequestID, Guid businessObjectUID, string columnName, object oldValue, object newProposedValue)
		{
			UndoCustomColumnChangeEventHandler handler = UndoCustomColumnChange;

			if (handler != null)
				handler(job, originatingRequestID, businessObjectUID, columnName, oldValue, newProposedValue);
		}

		#endregion

		#region Column change

		/// <summary>
		/// Lets a factory and the listeners of <see cref="PreProcessDataColumnChanges"/> act on a
		/// column change before it is sent; false cancels it.
		/// </summary>
		protected virtual bool PreProcessDataColumnEvents(Job job, string columnName, ArrayList columnChangeInfos)
		{
			PreProcessDataColumnChangesEventHandler handler = PreProcessDataColumnChanges;

			if (handler == null)
				return true;

			CancelEventArgs e = new CancelEventArgs();
			handler(job, columnName, columnChangeInfos, e);

			return !e.Cancel;
		}

		/// <summary>Whether the user may be asked about converting values when an object's unit changes.</summary>
		protected virtual bool IsOkToAskWhenChangingUnitOfMeasure(BusinessObject businessObject)
		{
			return businessObject.IsOkToAskWhenChangingUnitOfMeasure;
		}

		/// <summary>Whether the user may be asked about converting values when an object's currency changes.</summary>
		protected virtual bool IsOkToAskWhenChangingCurrency(BusinessObject businessObject)
		{
			return businessObject.IsOkToAskWhenChangingCurrency;
		}

		/// <summary>
		/// Converts a proposed value for one object and checks it; false (with the error in the
		/// validation result) when it is not acceptable.
		/// </summary>
		private bool ConvertProposedValue(BusinessObject businessObject, ColumnInfo info, object proposedValue, InputSource inputSource, IFormatProvider currencyFormatProvider, ref ValidationResult validationResult, out object convertedValue)
		{
			string conversionError;
			convertedValue = ConvertColumnValue(currencyFormatProvider, info, proposedValue, out conversionError);

			if (conversionError != null)
			{
				validationResult.AddError(conversionError);
				return false;
			}

			return ValidatePredefinedValue(info.mColumnName, inputSource, ref convertedValue, ref validationResult);
		}

		/// <summary>
		/// Changes a column of one object at once, on the business object thread (inside other
		/// work). Returns the request that undoes the change, or null when nothing changed.
		/// </summary>
		public IRequest ProcessDataColumnEventOnBusinessObjectThread(BusinessObject businessObject, string columnName, object proposedValue, InputSource inputSource, out bool isModified, out bool isValid, ref ValidationResult validationResult)
		{
			isModified = false;
			isValid = false;

			if (!IsBusinessObjectThread)
				throw CreateBOThreadException("Attempt to process a column change off the BO thread", businessObject.JobAttachedTo, this, businessObject);

			int columnIndex;
			ColumnInfo info = GetColumnInfo(GetBaseColumnName(columnName, out columnIndex)) ?? GetColumnInfo(columnName);
			if (info == null || businessObject.IsColumnReadOnly(columnName, inputSource))
				return null;

			Job job = businessObject.JobAttachedTo;
			IFormatProvider currencyFormatProvider = IsCurrencyFormatColumn(info) ? CurrencyUtils.CreateCurrencyFormatProvider(job.DisplayedCurrency) : null;
			object convertedValue;

			if (!ConvertProposedValue(businessObject, info, proposedValue, inputSource, currencyFormatProvider, ref validationResult, out convertedValue))
				return null;

			isValid = true;

			object currentValue = businessObject.GetColumnValue(columnName);
			if (object.Equals(currentValue, convertedValue) && !AlwaysRequestColumnChange(info))
				return null;

			ArrayList columnChangeInfos = new ArrayList();
			columnChangeInfos.Add(new ColumnChangeInfo(businessObject.UID, currentValue, convertedValue));

			if (!PreProcessDataColumnEvents(job, columnName, columnChangeInfos))
				return null;

			IRequest request = BusinessObjectRequestManager.CreateColumnChangeRequest(job, this, inputSource, columnName, columnIndex, columnChangeInfos, CurrentRequest);
			IRequest undoRequest = BusinessObjectRequestManager.CreateColumnChangeUndoRequest(request);

			businessObject.SetColumnValue(columnName, convertedValue, columnIndex, true, true);
			isModified = true;

			return undoRequest;
		}

		/// <summary>
		/// Converts and checks the proposed value for each object, collects the changes and sends
		/// them as one column change request. Returns the undo request, or null when nothing was
		/// sent.
		/// </summary>
		private IRequest ProcessDataColumnEventInternal(ArrayList businessObjects, string columnName, object proposedValue, InputSource inputSource, out bool changeWasRequested, out bool isValueDifferent, ref ValidationResult validationResult)
		{
			changeWasRequested = false;
			isValueDifferent = false;

			if (businessObjects == null || businessObjects.Count == 0)
				return null;

			int columnIndex;
			string baseColumnName = GetBaseColumnName(columnName, out columnIndex);
			ColumnInfo info = GetColumnInfo(baseColumnName) ?? GetColumnInfo(columnName);

			if (info == null)
				return null;

			Job job = ((BusinessObject)businessObjects[0]).JobAttachedTo;
			ArrayList columnChangeInfos = new ArrayList();
			IFormatProvider currencyFormatProvider = null;

			if (IsCurrencyFormatColumn(info))
				currencyFormatProvider = CurrencyUtils.CreateCurrencyFormatProvider(job.DisplayedCurrency);

			foreach (BusinessObject businessObject in businessObjects)
			{
				if (businessObject == null || businessObject.IsColumnReadOnly(columnName, inputSource))
					continue;

				object convertedValue;

				if (!ConvertProposedValue(businessObject, info, proposedValue, inputSource, currencyFormatProvider, ref validationResult, out convertedValue))
					continue;

				object currentValue = businessObject.GetColumnValue(columnName);

				if (!object.Equals(currentValue, convertedValue))
					isValueDifferent = true;
				else if (!AlwaysRequestColumnChange(info))
					continue;

				columnChangeInfos.Add(new ColumnChangeInfo(businessObject.UID, currentValue, convertedValue));
			}

			if (columnChangeInfos.Count == 0 || !PreProcessDataColumnEvents(job, columnName, columnChangeInfos))
				return null;

			changeWasRequested = true;

			return RequestColumnChange(job, inputSource, columnName, columnIndex, columnChangeInfos, false, null);
		}

		#endregion

		#region Business object events

		/// <summary>
		/// Handles the update of one object: cached while a batch runs, raised at once otherwise.
		/// </summary>
		protected internal void BusinessObjectUpdatedHandler(BusinessObjectUpdatedEventArgs e)
		{
			BusinessObject bo = e.UpdatedObject;

			if (IsBatchOperationInProgress(bo.JobAttachedTo))
				CacheBusinessObjectUpdatedEvent(bo);
			else
				HandleBusinessObjectUpdated(e);
		}

		/// <summary>
		/// Handles the deletion of one object: cached while a batch runs, raised at once otherwise.
		/// </summary>
		protected internal void BusinessObjectDeletedHandler(BusinessObjectDeletedEventArgs e)
		{
			BusinessObject bo = e.DeletedObject;

			if (IsBatchOperationInProgress(bo.JobAttachedTo))
				CacheBusinessObjectDeletedEvent(bo);
			else
				HandleBusinessObjectDeleted(e);
		}

		#endregion

		/// <summary>Whether any budget uses the object; a used currency or unit is locked.</summary>
		protected static bool OnIsUsedInBudget(BusinessObject businessObject)
		{
			IsUsedInBudgetEventArgs args = new IsUsedInBudgetEventArgs(businessObject);
			IsUsedInBudgetEventHandler handler = IsUsedInBudget;

			if (handler != null)
				handler(args);

			return args.IsUsed;
		}

		#region Users

		private static bool? mIsUserSecurityAdmin;

		/// <summary>Whether the current user is in the administrators group of the configuration (asked once).</summary>
		public static bool IsUserSecurityAdmin
		{
			get
			{
				if (mIsUserSecurityAdmin == null)
					mIsUserSecurityAdmin = GetIsUserSecurityAdmin(DirectoryEntryInfo.GetCurrentUser());

				return mIsUserSecurityAdmin.Value;
			}
		}

		/// <summary>Whether the user is in the administrators group; an empty group restricts no one.</summary>
		public static bool GetIsUserSecurityAdmin(DirectoryEntryInfo user)
		{
			return user != null && ActiveDirectoryUtility.CheckGroupMembership(user, AppConfiguration.Instance.AdminsGroup, false);
		}

		/// <summary>Whether the current user may delete jobs; an empty job deleters group allows everyone.</summary>
		public static bool IsUserJobDeleter
		{
			get { return ActiveDirectoryUtility.CheckGroupMembership(AppConfiguration.Instance.JobDeletersGroup, false); }
		}

		#endregion

		#region Job files

		/// <summary>Copies a file of the job's folder from the server's storage to this machine.</summary>
		public static bool DownloadJobFile(string jobCode, string fileNameNoPath)
		{
			return mServerProxy.DownloadJobFile(jobCode, fileNameNoPath);
		}

		/// <summary>Copies a file of one job's folder to another job's folder on this machine.</summary>
		public static bool DownloadJobFile(string sourceJobCode, string sourceFileNameNoPath, string destinationJobCode, string destinationFileNameNoPath)
		{
			return mServerProxy.DownloadJobFile(sourceJobCode, sourceFileNameNoPath, destinationJobCode, destinationFileNameNoPath);
		}

		/// <summary>Copies a file of the job's folder from this machine to the server's storage.</summary>
		public static void UploadJobFile(Job job, string fileNameNoPath)
		{
			mServerProxy.UploadJobFile(job.Code, fileNameNoPath);
		}

		public static bool JobFileExists(string jobCode, string fileNameNoPath)
		{
			return mServerProxy.JobFileExists(jobCode, fileNameNoPath);
		}

		/// <summary>Whether the job's workbook has changes not yet uploaded.</summary>
		public static bool IsWorkbookDirty(string jobCode)
		{
			return mServerProxy.IsWorkbookDirty(jobCode);
		}

		#endregion

		#region SQL commands and save

		/// <summary>
		/// Builds the SELECT, INSERT, UPDATE and DELETE texts of the factory's table. Each holds
		/// {0} for the (prefixed) table name.
		/// </summary>
		private void BuildSqlCommandTexts()
		{
			BuildSelectCommandText();
			BuildInsertCommandText();
			BuildUpdateCommandText();
			mDeleteCommandText = "DELETE FROM {0} WHERE [" + KeyColumnName + "] = @" + KeyColumnName;
		}

		protected virtual void BuildSelectCommandText()
		{
			SelectCommandText = "SELECT " + string.Join(", ", mDatabaseCommandColumnInfos.Select(info => "[" + info.mColumnName + "]").ToArray()) + " FROM {0}";
		}

		protected virtual void BuildInsertCommandText()
		{
			mInsertCommandText = "INSERT INTO {0} (" + string.Join(", ", mDatabaseCommandColumnInfos.Select(info => "[" + info.mColumnName + "]").ToArray())
				+ ") VALUES (" + string.Join(", ", mDatabaseCommandColumnInfos.Select(info => "@" + info.mColumnName).ToArray()) + ")";
		}

		protected virtual void BuildUpdateCommandText()
		{
			mUpdateCommandText = "UPDATE {0} SET " + string.Join(", ", mDatabaseCommandColumnInfos.Where(info => info.mColumnName != KeyColumnName)
				.Select(info => "[" + info.mColumnName + "] = @" + info.mColumnName).ToArray()) + " WHERE [" + KeyColumnName + "] = @" + KeyColumnName;
		}

		protected string InsertCommandText
		{
			get { return mInsertCommandText; }
		}

		/// <summary>
		/// Writes the added, changed and deleted rows of one table in the caller's transaction.
		/// </summary>
		public void SaveData(string jobCode, string tableName, ArrayList businessObjectValues, ArrayList deletedBusinessObjectUids, SqlConnection connection, TransactionWrapper transaction)
		{
			Dictionary<Guid, BusinessObjectState> failedByRecordUid = null;

			SaveData(jobCode, tableName, businessObjectValues, deletedBusinessObjectUids, connection, transaction, ref failedByRecordUid);

			if (failedByRecordUid != null && failedByRecordUid.Count > 0)
				throw new ApplicationException(string.Format("Saving {0} of job '{1}' failed for {2} row(s).", tableName, jobCode, failedByRecordUid.Count));
		}

		/// <summary>
		/// Writes the added, changed and deleted rows of one table in the caller's transaction.
		/// An update that finds no row is recorded in <paramref name="failedByRecordUid"/> when the
		/// caller passes a dictionary; without one it throws.
		/// </summary>
		public void SaveData(string jobCode, string tableName, ArrayList businessObjectValues, ArrayList deletedBusinessObjectUids, SqlConnection connection, TransactionWrapper transaction, ref Dictionary<Guid, BusinessObjectState> failedByRecordUid)
		{
			if (deletedBusinessObjectUids != null)
			{
				foreach (object deleted in deletedBusinessObjectUids)
				{
					using (SqlCommand command = CreateSaveCommand(string.Format(mDeleteCommandText, tableName), connection, transaction))
					{
						command.Parameters.Add("@" + KeyColumnName, SqlDbType.UniqueIdentifier).Value = (Guid)deleted;
						command.ExecuteNonQuery();
					}
				}
			}

			if (businessObjectValues == null)
				return;

			foreach (BusinessObjectDataState state in businessObjectValues)
			{
				if (state.RecordState != BusinessObjectState.Added && state.RecordState != BusinessObjectState.Modified)
					continue;

				bool isInsert = state.RecordState == BusinessObjectState.Added;
				string commandText = string.Format(isInsert ? mInsertCommandText : mUpdateCommandText, tableName);

				using (SqlCommand command = CreateSaveCommand(commandText, connection, transaction))
				{
					foreach (ColumnInfo info in mDatabaseCommandColumnInfos)
					{
						object value = state.ColumnValues[info.mColumnIndex];
						SqlParameter parameter = command.Parameters.Add("@" + info.mColumnName, info.Type);
						parameter.Value = ToDbValue(info, value);
					}

					int count = command.ExecuteNonQuery();

					if (count == 0 && !isInsert)
					{
						Guid uid = (Guid)state.ColumnValues[mKeyColumnIndex];

						if (failedByRecordUid == null)
							failedByRecordUid = new Dictionary<Guid, BusinessObjectState>();

						failedByRecordUid[uid] = state.RecordState;
					}
				}
			}
		}

		private static SqlCommand CreateSaveCommand(string commandText, SqlConnection connection, TransactionWrapper transaction)
		{
			SqlCommand command = DataAccessManager.CreateSqlCommand(commandText, connection);

			if (transaction != null)
				transaction.Assign(command);

			return command;
		}

		/// <summary>
		/// Turns a column value into what the database stores, as the timesheet bulk save does
		/// (TSDataReader): for reference types, uniqueidentifier and datetime columns, null or the
		/// column's empty value is stored as NULL (the load turns NULL back into the empty value)
		/// and text longer than the column is cut; other columns store null as their empty value.
		/// </summary>
		private static object ToDbValue(ColumnInfo info, object value)
		{
			if (value is IViewDependentValue)
				value = ((IViewDependentValue)value).StoredValue;

			if (value is Enum)
				value = Convert.ToInt32(value);

			if (!info.mDotNetType.IsValueType || info.Type == SqlDbType.UniqueIdentifier || info.Type == SqlDbType.DateTime)
			{
				if (value == null || object.Equals(value, info.DefaultValue))
					return DBNull.Value;

				string text = value as string;
				if (text != null && (info.Type == SqlDbType.NVarChar || info.Type == SqlDbType.Char) && info.Length > 0 && text.Length > info.Length)
					return text.Substring(0, info.Length);

				return value;
			}

			return value ?? info.DefaultValue;
		}

		#endregion
	}
}
