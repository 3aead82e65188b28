using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Knows every <see cref="BusinessObjectFactory"/> by table and type name, builds the objects of
	/// a loaded job from its state, runs the upgrade of a job's data and holds the state shared by
	/// all factories (jobs being upgraded, updates from links, the business object clipboard).
	/// </summary>
	public class BusinessObjectManager
	{
		private static readonly BusinessObjectManager mInstance = new BusinessObjectManager();

		// Factories in the order they registered, and by table and type name.
		private readonly ArrayList mFactories = new ArrayList();
		private readonly Dictionary<string, BusinessObjectFactory> mFactoriesByTableName = new Dictionary<string, BusinessObjectFactory>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, BusinessObjectFactory> mFactoriesByTypeName = new Dictionary<string, BusinessObjectFactory>();

		private readonly HashSet<string> mUpgradingJobCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, object> mCachedSettingsForUpdateFromLinks = new Dictionary<string, object>();
		private bool mIsUpdatingJobFromLinks;
		private ClipboardInfo mClipboardInfo;

		/// <summary>Raised once every factory has been registered and initialized.</summary>
		public event EventHandler Initialized;

		/// <summary>Raised when business objects are put on or taken off the clipboard.</summary>
		public event EventHandler ClipboardDataChanged;

		/// <summary>Raised with the text that tells how many requests wait for the business object thread.</summary>
		public event EventHandler<ProgressInfoEventArgs> ProgressInfoChanged;

		private BusinessObjectManager()
		{
		}

		public static BusinessObjectManager Instance
		{
			get { return mInstance; }
		}

		#region Factories

		/// <summary>
		/// Called at start-up after the factories are created: links the caption providers and
		/// consumers, passes the job's ready and closing steps on to the factories and tells the
		/// listeners that the factories are ready.
		/// </summary>
		private static readonly BusinessObjectRequestMarshaller mRequestMarshaller = new BusinessObjectRequestMarshaller();

		public void Initialize()
		{
			// Work requests sent through the bus carry business objects and factories by reference
			// to them (job, table, UID); this marshaller turns them into those references and back.
			TalvoNix.NetworkServices.Common.WorkRequest.RegisterMarshaller(mRequestMarshaller);

			foreach (BusinessObjectFactory factory in GetAllFactories())
			{
				factory.PopulateCaptionConsumerColumnNames();
			}

			JobFactory.GetFactory().JobReady += HandleJobReady;
			JobFactory.GetFactory().JobClosing += HandleJobClosing;
			JobFactory.GetFactory().JobIsDirty += HandleJobIsDirty;

			if (Initialized != null)
				Initialized(this, EventArgs.Empty);
		}

		public void RegisterFactory(BusinessObjectFactory factory)
		{
			lock (mFactories)
			{
				if (!mFactories.Contains(factory))
					mFactories.Add(factory);

				mFactoriesByTableName[factory.TableName] = factory;
				mFactoriesByTypeName[factory.GetType().FullName] = factory;
			}
		}

		/// <summary>The factories in the order they registered.</summary>
		public ICollection GetAllFactories()
		{
			lock (mFactories)
			{
				return new ArrayList(mFactories);
			}
		}

		/// <summary>The factory of a table; null when no factory has that table.</summary>
		public BusinessObjectFactory GetFactory(string tableName)
		{
			string prefix;

			return GetFactory(tableName, out prefix);
		}

		/// <summary>
		/// The factory of a table whose name may carry a database prefix (for example
		/// "[BidMaster].dbo.Jobs"); the prefix is returned apart.
		/// </summary>
		public BusinessObjectFactory GetFactory(string prefixedTableName, out string prefix)
		{
			prefix = string.Empty;

			if (string.IsNullOrEmpty(prefixedTableName))
				return null;

			string tableName = prefixedTableName;
			int separator = prefixedTableName.LastIndexOf('.');

			if (separator > -1)
			{
				prefix = prefixedTableName.Substring(0, separator + 1);
				tableName = prefixedTableName.Substring(separator + 1);
			}

			tableName = tableName.Trim('[', ']');

			BusinessObjectFactory factory;

			lock (mFactories)
			{
				mFactoriesByTableName.TryGetValue(tableName, out factory);
			}

			return factory;
		}

		/// <summary>The factory of the given full type name; null when none registered.</summary>
		public BusinessObjectFactory GetFactoryByTypeName(string typeName)
		{
			BusinessObjectFactory factory = null;

			if (typeName != null)
			{
				lock (mFactories)
				{
					mFactoriesByTypeName.TryGetValue(typeName, out factory);
				}
			}

			return factory;
		}

		/// <summary>Called when the outermost batch of a factory ends for a job.</summary>
		/// <remarks>
		/// Nothing in this tree ties manager-wide work to the end of one factory's batch; the
		/// factory raises its own cached events right after this call.
		/// </remarks>
		public void HandleFactoryBatchComplete(Job job, BusinessObjectFactory factory)
		{
		}

		public void UpdateProgressInfo(string formatString)
		{
			EventHandler<ProgressInfoEventArgs> handler = ProgressInfoChanged;

			if (handler != null)
				handler(this, new ProgressInfoEventArgs(formatString));
		}

		#endregion

		#region Job loading

		/// <summary>
		/// Builds the objects of a job from its state: the stored rows and the changes not yet
		/// saved. Every active factory then gets its own loading step, and at last
		/// <see cref="BusinessObjectFactory.PostJobLoaded"/>.
		/// </summary>
		public void HandleJobLoaded(Job job, CompleteJobState jobState)
		{
			List<BusinessObjectFactory> factories = GetAllFactories().Cast<BusinessObjectFactory>().Where(f => f.IsActive(job)).ToList();

			// Every factory has its tables for the job before any object is built, since objects
			// look up objects of other factories (of any factory: ExcelLinkFactory for the display
			// style of a BidMaster object).
			foreach (BusinessObjectFactory factory in GetAllFactories())
				factory.PrepareJob(job);

			foreach (BusinessObjectFactory factory in factories)
			{
				if (jobState != null)
				{
					string prefixedTableName = factory.TablePrefix + factory.TableName;
					ArrayList dataStates = jobState.GetBusinessObjectDataList(prefixedTableName) ?? jobState.GetBusinessObjectDataList(factory.TableName);

					if (dataStates != null)
						factory.LoadBusinessObjects(job, dataStates);

					ArrayList deletedUids = jobState.GetDeletedBusinessObjectUids(prefixedTableName) ?? jobState.GetDeletedBusinessObjectUids(factory.TableName);

					if (deletedUids != null)
					{
						foreach (Guid uid in deletedUids)
							factory.AddBusinessObjectToDeletedList(job, prefixedTableName, uid);
					}
				}

				factory.HandleJobLoadedEx(job, jobState);
			}

			foreach (BusinessObjectFactory factory in factories)
			{
				factory.PostJobLoaded(job);
			}
		}

		/// <summary>Every active factory handles the ready job, then its post-ready step.</summary>
		private void HandleJobReady(Job job)
		{
			List<BusinessObjectFactory> factories = GetAllFactories().Cast<BusinessObjectFactory>().Where(f => f.IsActive(job)).ToList();

			foreach (BusinessObjectFactory factory in factories)
				factory.HandleJobReady(job);

			foreach (BusinessObjectFactory factory in factories)
				factory.HandlePostJobReady(job);
		}

		/// <summary>Every active factory gives its view of whether the job is dirty.</summary>
		private void HandleJobIsDirty(JobIsDirtyEventArgs args)
		{
			foreach (BusinessObjectFactory factory in GetAllFactories())
			{
				if (factory.IsActive(args.Job))
					args.IsDirty = factory.HandleJobIsDirty(args);
			}
		}

		/// <summary>Every active factory lets go of the closing job's objects, the last registered first.</summary>
		private void HandleJobClosing(Job job)
		{
			foreach (BusinessObjectFactory factory in GetAllFactories().Cast<BusinessObjectFactory>().Reverse())
			{
				if (factory.IsActive(job))
					factory.HandleJobClosing(job);
			}
		}

		#endregion

		#region Upgrade

		public bool IsJobUpgrading(string jobCode)
		{
			lock (mUpgradingJobCodes)
			{
				return jobCode != null && mUpgradingJobCodes.Contains(jobCode);
			}
		}

		public void SetJobUpgrading(string jobCode, bool isUpgrading)
		{
			lock (mUpgradingJobCodes)
			{
				if (isUpgrading)
					mUpgradingJobCodes.Add(jobCode);
				else
					mUpgradingJobCodes.Remove(jobCode);
			}
		}

		/// <summary>
		/// Upgrades the database of a job to the running version, in one transaction: the
		/// non-factory steps, the factory tables, then the data of every factory, written back
		/// through the tables' own rows. Returns whether it succeeded.
		/// </summary>
		public bool UpgradeData(Guid jobUid, Guid requestorUid, bool isUpgradeBackupNeeded)
		{
			Job job = JobFactory.GetFactory().GetJob(jobUid);

			if (job == null)
				return false;

			if (!job.IsUpgradeNeeded)
				return true;

			string originalVersion = job.AppVersion ?? string.Empty;

			if (isUpgradeBackupNeeded)
				DataAccessManager.BackupJobFolder(job.Code);

			List<BusinessObjectFactory> factories = GetAllFactories().Cast<BusinessObjectFactory>().Where(f => f.CanUpgrade(job)).ToList();
			SqlConnection connection = DataAccessManager.GetDatabaseConnection(job.Code, true, false);
			TransactionWrapper transaction = null;

			try
			{
				transaction = DataAccessManager.BeginTransaction(connection);

				NonFactoryUpgrade.Upgrade(job, originalVersion, false, connection, transaction);

				foreach (BusinessObjectFactory factory in factories)
					factory.UpgradeTable(job, connection, transaction, false);

				BusinessObjectFactory.ClearCachedUpgradeSystemTables();

				using (DataSet ds = new DataSet())
				{
					foreach (BusinessObjectFactory factory in factories)
						factory.LoadData(job, connection, transaction, ds);

					foreach (BusinessObjectFactory factory in factories)
						factory.UpgradeData(job, ds, originalVersion);

					foreach (BusinessObjectFactory factory in factories)
						factory.PostUpgradeData(job, ds, originalVersion);

					foreach (BusinessObjectFactory factory in factories)
						WriteUpgradedTable(job, factory, ds.Tables[factory.TableName], connection, transaction);
				}

				foreach (BusinessObjectFactory factory in factories)
					factory.UpgradeTable(job, connection, transaction, true);

				NonFactoryUpgrade.Upgrade(job, originalVersion, true, connection, transaction);

				DataAccessManager.CommitTransaction(transaction);

				return true;
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Error, "Upgrading job '{0}' from version '{1}' failed: {2}", job.Code, originalVersion, ex);

				if (transaction != null)
					DataAccessManager.RollbackTransaction(transaction);

				return false;
			}
			finally
			{
				BusinessObjectFactory.ClearCachedUpgradeSystemTables();
				BusinessObjectFactory.ClearCachedUpgradeUnitOfMeasureRows();

				if (transaction != null)
					transaction.Dispose();

				DataAccessManager.CloseDatabaseConnection(connection);
			}
		}

		/// <summary>Writes the changed rows of an upgraded table back to its database table.</summary>
		private static void WriteUpgradedTable(Job job, BusinessObjectFactory factory, DataTable table, SqlConnection connection, TransactionWrapper transaction)
		{
			if (table == null || table.GetChanges() == null)
				return;

			string databaseName = factory.TablePrefix == DataAccessManager.BidMasterTablePrefix ? DatabaseServer.BidMasterDatabaseName : connection.Database;

			using (ConnectionContext context = DataAccessManager.GetConnectionContext(databaseName, connection, transaction))
			using (SqlDataAdapter adapter = new SqlDataAdapter())
			{
				adapter.SelectCommand = DataAccessManager.CreateSqlCommand("SELECT * FROM " + context.TablePrefix + factory.TableName, context);

				using (SqlCommandBuilder builder = new SqlCommandBuilder(adapter))
				{
					builder.ConflictOption = ConflictOption.OverwriteChanges;
					adapter.UpdateCommand = builder.GetUpdateCommand(true);
					adapter.InsertCommand = builder.GetInsertCommand(true);
					adapter.DeleteCommand = builder.GetDeleteCommand(true);

					if (transaction != null)
					{
						transaction.Assign(adapter.UpdateCommand);
						transaction.Assign(adapter.InsertCommand);
						transaction.Assign(adapter.DeleteCommand);
					}

					adapter.Update(table);
				}
			}
		}

		#endregion

		#region Currency

		/// <summary>
		/// Converts the currency-dependent values of every object of the job whose currency's
		/// rate changed, by the ratio of the new rate to the old. Objects without a currency of
		/// their own follow the job's default currency.
		/// </summary>
		public void ConvertCurrencyDependentColumnValues(Job job, Guid defaultCurrencyUid, IDictionary<Guid, double> oldToNewConversionRates)
		{
			List<BusinessObjectFactory> factories = GetAllFactories().Cast<BusinessObjectFactory>().Where(f => f.IsActive(job)).ToList();

			BusinessObjectFactory.SetCurrencyConversionInProgress(job, true);
			foreach (BusinessObjectFactory factory in factories)
				factory.PreCurrencyExchangeRateUpdated(job);

			foreach (BusinessObjectFactory factory in factories)
			{
				if (!factory.IsCurrencyAware || !factory.CanConvertCurrencyDependentColumnValuesWhenRateChanges)
					continue;

				foreach (BusinessObject businessObject in new ArrayList(factory.GetBusinessObjects(job)))
				{
					Guid currencyUid = businessObject.CurrencyUID;

					if (currencyUid == Guid.Empty)
						currencyUid = defaultCurrencyUid;

					double factor;

					if (oldToNewConversionRates.TryGetValue(currencyUid, out factor) && factor != 1.0)
						businessObject.ConvertCurrencyDependentColumnValues(businessObject, factor);
				}
			}

			foreach (BusinessObjectFactory factory in factories)
			{
				foreach (Guid currencyUid in oldToNewConversionRates.Keys)
					factory.PostCurrencyExchangeRateUpdated(job, currencyUid);

				factory.PostCurrencyExchangeRateUpdated(job);
			}

			BusinessObjectFactory.SetCurrencyConversionInProgress(job, false);
		}

		#endregion

		#region Updates from links

		/// <summary>Whether the job is being updated from its spreadsheet links.</summary>
		public bool IsUpdatingJobFromLinks
		{
			get { return mIsUpdatingJobFromLinks; }
			set
			{
				mIsUpdatingJobFromLinks = value;

				// The answers given during one update apply to that update only.
				if (!value)
					mCachedSettingsForUpdateFromLinks.Clear();
			}
		}

		public T GetCachedSettingForUpdateFromLinks<T>(string key)
		{
			object value;

			if (mCachedSettingsForUpdateFromLinks.TryGetValue(key, out value) && value is T)
				return (T)value;

			return default(T);
		}

		public void SetCachedSettingForUpdateFromLinks<T>(string key, T value)
		{
			if (value == null)
				mCachedSettingsForUpdateFromLinks.Remove(key);
			else
				mCachedSettingsForUpdateFromLinks[key] = value;
		}

		#endregion

		#region Confirmation

		/// <summary>Asks the user a yes/no question about an object.</summary>
		public bool GetConfirmationFromUser(string message, BusinessObject businessObject)
		{
			return GetConfirmationFromUser(null, message, businessObject, false, false);
		}

		/// <summary>
		/// Asks the user a yes/no question. A response code whose answer the user chose to keep
		/// gives that answer without asking; the question then offers to keep the answer. Without
		/// user interaction the default answer is taken. The last two arguments (the text and
		/// height of the keep-answer box) are laid out by the form itself.
		/// </summary>
		public bool GetConfirmationFromUser(string responseCode, string message, BusinessObject businessObject = null, bool defaultResponse = false, bool allowNeverAskAgain = true, bool defaultNeverAskAgain = false, string neverAskAgainText = null, int height = 0)
		{
			bool hasResponseCode = !string.IsNullOrEmpty(responseCode);

			if (hasResponseCode)
			{
				bool[] storedResponse = UserPreferences.GetUserResponse(responseCode);

				if (storedResponse != null && storedResponse.Length > 0)
					return storedResponse[0];
			}

			if (!UIHelper.IsUserInteractionAllowed)
				return defaultResponse;

			ConfirmationOptions options = ConfirmationOptions.Yes | ConfirmationOptions.No;
			if (hasResponseCode && allowNeverAskAgain)
				options |= ConfirmationOptions.RememberChoice;

			string caption = businessObject != null ? businessObject.ReadableName : null;

			using (HDYesNoForm form = new HDYesNoForm(options, defaultResponse ? ConfirmationCode.Yes : ConfirmationCode.No, message, caption))
			{
				form.ShowDialog();

				bool answer = form.ConfirmationResult.mCode == ConfirmationCode.Yes;

				if (hasResponseCode && form.ConfirmationResult.mRemember)
					UserPreferences.SaveUserResponse(responseCode, answer);

				return answer;
			}
		}

		/// <summary>
		/// Asks the user a yes/no question about an object and puts the answer in the first of the
		/// responses, as stored answers are kept (see UserPreferences.GetUserResponse).
		/// </summary>
		public bool GetConfirmationFromUser(string message, BusinessObject businessObject, bool[] responses)
		{
			bool answer = GetConfirmationFromUser(message, businessObject);
			if (responses != null && responses.Length > 0)
				responses[0] = answer;
			return answer;
		}

		/// <summary>
		/// Asks whether an object may be overwritten; the answer may be applied to the remaining
		/// objects of the same operation.
		/// </summary>
		public bool GetConfirmationFromUser(string message, BusinessObject businessObject, string responseCode, bool defaultResponse, out bool applyToAll, out ConfirmationCode confirmationCode)
		{
			applyToAll = false;

			if (!UIHelper.IsUserInteractionAllowed)
			{
				confirmationCode = defaultResponse ? ConfirmationCode.Yes : ConfirmationCode.No;
				return defaultResponse;
			}

			string caption = businessObject != null ? businessObject.ReadableName : null;

			using (HDYesNoForm form = new HDYesNoForm(ConfirmationOptions.YesNoCancel | ConfirmationOptions.RememberChoice, defaultResponse ? ConfirmationCode.Yes : ConfirmationCode.No, message, caption))
			{
				form.ShowDialog();

				confirmationCode = form.ConfirmationResult.mCode;
				applyToAll = form.ConfirmationResult.mRemember;

				return confirmationCode == ConfirmationCode.Yes;
			}
		}

		#endregion

		#region Clipboard

		/// <summary>
		/// Puts business objects on the clipboard: their identity for pasting inside the program
		/// and their text for other programs.
		/// </summary>
		public void SetClipboardData(ArrayList businessObjects, bool isCut, ArrayList columnNames)
		{
			SetClipboardData(businessObjects, isCut, columnNames == null ? null : (string[])columnNames.ToArray(typeof(string)));
		}

		public void SetClipboardData(ArrayList businessObjects, bool isCut, string[] columnNames)
		{
			if (businessObjects == null || businessObjects.Count == 0)
				return;

			BusinessObject first = (BusinessObject)businessObjects[0];
			ArrayList uids = new ArrayList();

			foreach (BusinessObject businessObject in businessObjects)
				uids.Add(businessObject.UID);

			mClipboardInfo = new ClipboardInfo(first.JobAttachedTo.Code, first.Factory.TableName, uids, isCut, columnNames != null);

			DataObject data = new DataObject();
			AddExternalFormatsToDataObject(data, businessObjects, columnNames == null ? null : new ArrayList(columnNames));
			Clipboard.SetDataObject(data, false);

			if (ClipboardDataChanged != null)
				ClipboardDataChanged(this, EventArgs.Empty);
		}

		/// <summary>The objects that the clipboard information names, as far as they still exist.</summary>
		public ArrayList RetrieveClipboardBusinessObjects(ClipboardInfo info)
		{
			return info == null ? new ArrayList() : new ArrayList(info.BusinessObjects);
		}

		/// <summary>The business objects last put on the clipboard; null when the clipboard holds other data.</summary>
		public ClipboardInfo GetClipboardInfo(bool clear)
		{
			ClipboardInfo info = mClipboardInfo;

			if (clear && info != null)
			{
				mClipboardInfo = null;

				if (ClipboardDataChanged != null)
					ClipboardDataChanged(this, EventArgs.Empty);
			}

			return info;
		}

		public bool IsClipboardTextAvailable(bool includeBusinessObjects)
		{
			return Clipboard.ContainsText() && (includeBusinessObjects || mClipboardInfo == null);
		}

		/// <summary>Adds the objects as tab-separated text and as CSV to the data object.</summary>
		public void AddExternalFormatsToDataObject(DataObject dataObject, ArrayList businessObjects, ArrayList columnNames)
		{
			ArrayList table = CreateClipboardTable(businessObjects, columnNames);

			dataObject.SetData(DataFormats.UnicodeText, GetTabularStringFromBusinessObjects(table));
			dataObject.SetData(DataFormats.CommaSeparatedValue, GetCsvStreamFromBusinessObjects(table));
		}

		/// <summary>The rows (string arrays) as lines of tab-separated values.</summary>
		public string GetTabularStringFromBusinessObjects(ArrayList table)
		{
			StringBuilder text = new StringBuilder();

			foreach (string[] row in table)
				text.AppendLine(string.Join("\t", row.Select(value => value ?? string.Empty).ToArray()));

			return text.ToString();
		}

		/// <summary>The rows (string arrays) as comma-separated values, UTF-8.</summary>
		public Stream GetCsvStreamFromBusinessObjects(ArrayList table)
		{
			StringBuilder text = new StringBuilder();

			foreach (string[] row in table)
				text.AppendLine(string.Join(",", row.Select(value => QuoteCsv(value ?? string.Empty)).ToArray()));

			return new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()));
		}

		private static string QuoteCsv(string value)
		{
			if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
				return value;

			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		private static ArrayList CreateClipboardTable(ArrayList businessObjects, ArrayList columnNames)
		{
			ArrayList table = new ArrayList();

			if (businessObjects == null || businessObjects.Count == 0)
				return table;

			BusinessObjectFactory factory = ((BusinessObject)businessObjects[0]).Factory;
			string[] names = (string[])(columnNames ?? factory.ReadableColumnNames).ToArray(typeof(string));

			foreach (BusinessObject businessObject in businessObjects)
				table.Add(names.Select(name => Convert.ToString(businessObject.GetDisplayColumnValue(name))).ToArray());

			return table;
		}

		#endregion
	}

	/// <summary>The progress text of the business object thread.</summary>
	public class ProgressInfoEventArgs : EventArgs
	{
		public ProgressInfoEventArgs(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}
}
