/*
 * Manages per-job Currency records through the shared business-object factory. A single static
 * instance is bound to the Currencies table in Initialize, creates records through CreateCommand
 * paired with a name-keyed GetCommand, and rebuilds existing rows from column values. Under one
 * lock it also caches, per job, the display currency named in AppConfiguration and the job default
 * currency. HandleJobReady and HandlePostJobReady fill these caches, job and configuration events
 * update them, and HandleJobClosing drops them. A per-job change handler passes conversion-rate
 * changes on as ratios for converting currency-dependent columns, and validation turns entered
 * codes into CurrencySymbolInfo and back.
 */
#region Namespaces
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;
#endregion

namespace TalvoNix.UnitConversionServices
{
	public class CurrencyFactory : BusinessObjectFactory, IBareBonesFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.UnitConversionServices.CurrencyFactory";
		/// <summary>
		/// Same value as Fields.Code; both resolve to Currency.ColumnNameCode.
		/// </summary>
		public const string FIELD_Currencies_Code = Currency.ColumnNameCode;

		/// <summary>Column names of the Currencies table.</summary>
		public static class Fields
		{
			public const string Code = Currency.ColumnNameCode;
		}

		#region Variables

		/// <summary>
		/// Created on first use of the type, so the constructor's subscriptions to JobFactory and
		/// AppConfiguration are in place before Initialize runs.
		/// </summary>
		private static CurrencyFactory mInstance = new CurrencyFactory();
		/// <summary>
		/// Shared by every job and created lazily on the first AddCurrenciesChangedHandler call, so
		/// the same delegate instance can later be removed.
		/// </summary>
		private static BusinessObjectFactory.BusinessObjectsChangedEventHandler mCurrenciesChangedHandler = null;
		#endregion

		#region Initialize

		/// <summary>
		/// Must run before the factory is used; it binds the instance to the Currencies table with
		/// a Currency as template.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new Currency(), "Currencies");
		}

		#endregion

		#region GetFactory
		public static CurrencyFactory GetFactory()
		{
			return mInstance;
		}
		#endregion

		#region GetSystemBaseCurrency
		public Currency GetSystemBaseCurrency(Job job)
		{
			// If several currencies are flagged as system base, the first one returned wins; with
			// none flagged the result is null.
			ArrayList currencies = GetBusinessObjects(job, Currency.ColumnNameIsSystemBase, true);
			if (currencies.Count > 0)
			{
				return (Currency)currencies[0];
			}
			return null;
		}

		#endregion

		#region Create Methods

		//*****************************************************************
		//
		// Create Methods
		//
		//*****************************************************************

		public Currency CreateCurrency(Job job, TalvoNix.UtilityServices.Configuration.ICurrency currency)
		{
			// Unpacks the configuration currency into the full overload, so currency must not be
			// null.
			return CreateCurrency(job, currency.Name, currency.Code, currency.ConversionRate, currency.DecimalSeparator,
				currency.DigitGroupingSeparator, currency.PositiveValuePattern, currency.NegativeValuePattern, currency.DigitGroupSize);
		}

		public Currency CreateCurrency(Job job, string name, string code, double conversionRate, string decimalSeparator,
            string digitGroupSeparator, int positiveValuePattern, int negativeValuePattern, int digitGroupSize)
        {
            // The base class receives both the create command and a lookup keyed only on name.
            return (Currency)CreateBusinessObject(job, new CreateCommand(job, name, code, conversionRate, decimalSeparator,
                digitGroupSeparator, positiveValuePattern, negativeValuePattern, digitGroupSize), new GetCommand(name));
        }
		/// <summary>
		/// Holds every constructor argument until the base class asks for the object through
		/// NewBusinessObject.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mName;
			private string mCode;
			private double mConversionRate;
			private string mDecimalSeparator;
			private string mDigitGroupingSeparator;
            private int mNegativeValuePattern;
            private int mPositiveValuePattern;
            private int mDigitGroupSize;

            public CreateCommand(Job job, string name, string code, double conversionRate,
                string decimalSeparator, string digitGroupSeparator, int positiveValuePattern, int negativeValuePattern, int digitGroupSize)
			{
				mJob = job;
				mName = name;
				mCode = code;
				mConversionRate = conversionRate;
				mDecimalSeparator = decimalSeparator;
				mDigitGroupingSeparator = digitGroupSeparator;
                mPositiveValuePattern = positiveValuePattern;
                mNegativeValuePattern = negativeValuePattern;
                mDigitGroupSize = digitGroupSize;
			}
			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
                // The factory argument is cast to CurrencyFactory, so this command only works with
                // this factory.
                return new Currency(mJob, mName, mCode, mConversionRate, mDecimalSeparator, mDigitGroupingSeparator, mPositiveValuePattern, mNegativeValuePattern, mDigitGroupSize, (CurrencyFactory)factory);
			}
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default record has an empty name and code and a rate of 1, and takes its number
			// formatting from the US dollar settings in CurrencyUtils.
			CurrencyInfo info = CurrencyUtils.USDollar;
			return CreateCurrency(job, string.Empty, string.Empty, 1, info.DecimalSeparator,
				info.DigitGroupingSeparator, info.PositiveValuePattern, info.NegativeValuePattern, info.DigitGroupSize);
		}

		public override bool IsDataCopiedToNewJobs
		{
			get
			{
				return true;
			}
		}


		#endregion

		#region Get Methods
		//*****************************************************************
		//
		// Get Methods
		//
		//*****************************************************************

		public Currency GetCurrency(Job job, string name)
		{
			// Looks up by the name column; GetCommand and both per-job caches also identify
			// currencies by name.
			return (Currency)GetBusinessObject(job, Currency.ColumnNameName, name);
		}

		public Currency GetCurrency(Job job, Guid UID)
		{
			return (Currency)GetBusinessObject(job, UID);
		}
		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string name)
			{
				// mColumnValues is inherited, and only the name column is set.
				mColumnValues[Currency.ColumnNameName] = name;
			}
		}

		#endregion

		#region CreateExistingBusinessObject

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Currency(job, columnValues, this);
		}
		#endregion

		#region HasSecurityFields
		public override bool HasSecurityFields
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region GetBusinessObjectsToClone
		protected override IEnumerable<BusinessObject> GetBusinessObjectsToClone(Job sourceJob, bool bareBones, bool overwrite)
		{
			if (bareBones)
			{
				// A bare-bones copy clones only currencies that cannot be deleted. ToList runs the
				// query once, at this point.
				return GetBusinessObjects(sourceJob).OfType<BusinessObject>().Where(c => !c.CanBeDeleted).ToList();
			}
			else
			{
				return base.GetBusinessObjectsToClone(sourceJob, bareBones, overwrite);
			}
		}
		#endregion



		#region Validation

		//*****************************************************************		
		//
		// Validation Methods
		//
		//*****************************************************************



		public override string ToString()
		{
			// Used as the object name in the validation error raised by PreCreateBusinessObjects.
			return "Currency";
		}

		public override bool AlwaysRequestColumnChange(ColumnInfo columnInfo)
		{
			// True only for the conversion-rate column, whose entered value
			// PreCreateBusinessObjects inverts.
			return columnInfo.mColumnName == Currency.ColumnNameConversionRate;
		}

		protected override object ConvertColumnValue(IFormatProvider formatProvider, ColumnInfo info, object proposedValue, out string conversionError)
		{
			// A CurrencySymbolInfo chosen from the code drop-down is reduced to its Code string,
			// so base conversion only sees text for this column.
			if (info.mColumnName == Currency.ColumnNameCode && proposedValue is CurrencySymbolInfo)
			{
				proposedValue = ((CurrencySymbolInfo)proposedValue).Code;
			}
			return base.ConvertColumnValue(formatProvider, info, proposedValue, out conversionError);
		}

		/// <summary>
		/// For the code column the value is turned into a CurrencySymbolInfo before base validation
		/// and back into its code string afterwards.
		/// </summary>
		internal protected override bool ValidatePredefinedValue(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			if (columnName == Currency.ColumnNameCode)
			{
				// A CurrencySymbolInfo passes through unchanged; a string is resolved; any other
				// type, null included, becomes CurrencySymbolInfo.Invalid.
				if (!(proposedValue is CurrencySymbolInfo))
				{
					if (proposedValue is string)
					{
						// the code is the code or the symbol.
						CurrencySymbolInfo info = CurrencyUtils.GetCurrencySymbolInfo((string)proposedValue);
						if (info == null)
						{
							info = CurrencyUtils.GetCurrencySymbolInfoBySymbol((string)proposedValue);
							if (info == null)
							{
								info = new CurrencySymbolInfo((string)proposedValue);
							}
						}
						proposedValue = info;
					}
					else
					{
						// there is no valid code.
						proposedValue = CurrencySymbolInfo.Invalid;
					}
				}
			}
			bool rVal = base.ValidatePredefinedValue(columnName, inputSource, ref proposedValue, ref validationResult);

			if (columnName == Currency.ColumnNameCode)
			{
				// Turns the value back into the code string, so the column stores text.
				proposedValue = ((CurrencySymbolInfo)proposedValue).Code;
			}
			return rVal;
		}

		/// <summary>
		/// Normalises the value before objects are created: a symbol info becomes its code, and a
		/// conversion rate is checked and inverted. This override always returns null.
		/// </summary>
		protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
		{
			aborted = false;
			if (columnName == Currency.ColumnNameCode && proposedValue is CurrencySymbolInfo)
			{
				proposedValue = ((CurrencySymbolInfo)proposedValue).Code;
			}
			else if (columnName == Currency.ColumnNameConversionRate && proposedValue is double)
			{
				double newValue = (double)proposedValue;
				// A zero or negative rate aborts creation. The error dialog appears only when user
				// interaction is allowed; otherwise the abort is silent.
				if (newValue <= 0)
				{
					aborted = true;
					if (UIHelper.IsUserInteractionAllowed)
					{
						ValidationResult validationResult = new ValidationResult();
						validationResult.AddError(columnName, ToString(), GetColumnInfo(columnName).CleanCaption, UIContent.ValidateNumericValueMustBePositive);
						ErrorHandler.Instance.ShowValidationError(validationResult);
					}
				}
				else
				{
					// The entered rate is stored inverted: entering 4 stores 0.25, and entering
					// 0.5 stores 2.
					newValue = 1.0 / newValue;
					proposedValue = newValue;
				}
			}
			return null;
		}



		#endregion

		#region Handle Events
		//*****************************************************************
		//
		// Handle Events
		//
		//*****************************************************************

		#region Currencies Changed, Currency Added/Removed and Current Display Currency Changed
		static public bool IgnoreNullCurrencyCheck
		{
			get;
			set;
		}
		/// <summary>
		/// Raised once per job by HandleJobsUpdated after that job's default currency name changed.
		/// </summary>
		public event JobEventHandler JobDefaultCurrencyChanged;


		#region Variables
		/// <summary>
		/// A job whose entry holds null has no display currency set. A job with no entry at all has
		/// not been through HandleJobReady, or has been closed.
		/// </summary>
		private Dictionary<Job, Currency> mDisplayCurrencies = new Dictionary<Job, Currency>();
		private Dictionary<Job, Currency> mDefaultCurrencies = new Dictionary<Job, Currency>();
		/// <summary>
		/// Guards both dictionaries; every read and write of them takes this lock.
		/// </summary>
		private object mCurrenciesLock = new object();
		#endregion
		#region Constructor
		private CurrencyFactory()
		{
			// Runs only once, because the constructor is private and only the static instance
			// calls it.
			JobFactory.GetFactory().BusinessObjectsUpdated += new BusinessObjectsUpdatedEventHandler(HandleJobsUpdated);
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged += new EventHandler<CurrentDisplayCurrencyChangedEventArgs>(HandleCurrentDisplayCurrencyChanged);
		}

		#endregion
		#region GetDisplayCurrency
		public Currency GetDisplayCurrency(Job job)
		{
			return GetDisplayCurrency(job, false);
		}

		public Currency GetDisplayCurrency(Job job, bool useDefaultForAsEntered)
		{
			// Returns the cached display currency. If that is null and useDefaultForAsEntered is
			// true, the cached job default is returned instead. A job missing from the cache gives
			// null.
			lock (mCurrenciesLock)
			{
				Currency rVal = null;
				if (mDisplayCurrencies.ContainsKey(job))
				{
					rVal = mDisplayCurrencies[job];
				}
				if (rVal == null & useDefaultForAsEntered && mDefaultCurrencies.ContainsKey(job))
				{
					rVal = mDefaultCurrencies[job];
				}
				return rVal;
			}
		}

		public Currency GetDefaultCurrency(Job job)
		{
			Currency currency = null;
			// The cache is read under the lock and the log is written outside it. A missing
			// default is logged only for jobs whose IsJobReady is true.
			lock (mCurrenciesLock)
			{
				currency = mDefaultCurrencies.ContainsKey(job) ? mDefaultCurrencies[job] : null;
			}
			if (currency == null && job != null && job.IsJobReady)
			{
				LogManager.Log(Level.Debug, "GetDefaultCurrency(): Default Currency is null for job '{0}'", job.Code);
			}
			return currency;
		}

		#endregion
		#region HandleCurrentDisplayCurrencyChanged
		void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
		{
			lock (mCurrenciesLock)
			{
				// Iterates over a copy of the keys because the loop writes to the same dictionary.
				foreach (Job currentDisplayJob in new List<Job>(mDisplayCurrencies.Keys))
				{
					// Jobs are matched by Code, so every cached job with that code receives the
					// new display currency.
					if (currentDisplayJob.Code == e.JobCode)
					{
						if (string.IsNullOrEmpty(e.CurrentDisplayCurrencyName))
						{
							// An empty or null name sets the entry to null instead of removing the
							// job.
							mDisplayCurrencies[currentDisplayJob] = null;
						}
						else
						{
							mDisplayCurrencies[currentDisplayJob] = GetCurrency(currentDisplayJob, e.CurrentDisplayCurrencyName);
						}
					}
				}
			}
		}

		#endregion
		#region HandleCurrencyAddedRemoved
		void AddCurrenciesChangedHandler(Job job)
		{
			// Reuses the single shared delegate so that the later removal matches the one that was
			// added.
			if (mCurrenciesChangedHandler == null)
			{
				mCurrenciesChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleCurrenciesChanged);
			}
			AddBusinessObjectsChangedEventHandler(job, mCurrenciesChangedHandler);
		}
		void RemoveCurrenciesChangedHandler(Job job)
		{
			if (mCurrenciesChangedHandler != null)
			{
				RemoveBusinessObjectsChangedEventHandler(job, mCurrenciesChangedHandler);
			}
		}
		#endregion
		#region HandleCurrenciesChanged
		/// <summary>
		/// Runs for each batch of currency changes in a job. It first clears the configured display
		/// currency if that currency was deleted or renamed. It then collects conversion-rate
		/// changes as new/old ratios and passes them on, with the default currency UID when found.
		/// </summary>
		void HandleCurrenciesChanged(BusinessObjectsChangedEventArgs args)
		{
			bool hasDefaultCurrency = args.Job.DefaultCurrencyInfo != null;
			// Deletions and updates always start processing; creations count only when the job
			// carries DefaultCurrencyInfo.
			if ((args.DeletedArgsList.Count > 0) || (args.UpdatedArgsList.Count > 0) || (hasDefaultCurrency && args.CreatedArgsList.Count > 0))
			{
				// If the deleted currency is the name specified in AppConfiguration, remove it (AppConfiguration will raise its
				// event if the display currency changed due to remove)
				Job job = args.Job;
				string displayCurrencyName = AppConfiguration.Instance.GetDisplayCurrencyName(job.Code);
				if (displayCurrencyName != null)
				{
					bool currentCurrencyDeleted = false;
					// Scanning stops at the first match. A rename counts as a deletion when the
					// old name equals the display currency name.
					for (int i = 0; (!currentCurrencyDeleted) && (i < args.DeletedArgsList.Count); ++i)
					{
						if (((Currency)((BusinessObjectDeletedEventArgs)args.DeletedArgsList[i]).DeletedObject).Name == displayCurrencyName)
						{
							currentCurrencyDeleted = true;
						}
					}
					for (int i = 0; (!currentCurrencyDeleted) && (i < args.UpdatedArgsList.Count); ++i)
					{
						BusinessObjectUpdatedEventArgs currencyArgs = (BusinessObjectUpdatedEventArgs)args.UpdatedArgsList[i];
						if ((currencyArgs.IsChanged(Currency.ColumnNameName)) && (object.Equals(currencyArgs.GetOldValue(Currency.ColumnNameName), displayCurrencyName)))
						{
							currentCurrencyDeleted = true;
						}
					}
					if (currentCurrencyDeleted)
					{
						// AppConfiguration is not called directly; the call with a null name is
						// queued through GuiThreadInvoker.BeginInvoke.
						GuiThreadInvoker.BeginInvoke(new Action<string, string>(AppConfiguration.Instance.SetDisplayCurrencyName), job.Code, null);
					}
				}

				// From the updated currencies, find the changed conversion rates for non-deleted currencies. Send this
				// information to BusinessObjectManager.ConvertCurrencyDependentColumnValues, which will take care of
				// updating all currency-dependent columns in the job's table.
				SortedDictionary<Guid, double> oldToNewConversionRate = new SortedDictionary<Guid, double>();
				// Stays Guid.Empty when no default currency is found, and is passed on with that
				// value.
				Guid newDefaultCurrencyUID = Guid.Empty;
				foreach (BusinessObjectUpdatedEventArgs currencyArgs in args.UpdatedArgsList)
				{
					BusinessObjectUpdatedEventArgs.Column conversionRtCol = currencyArgs.GetColumn(Currency.ColumnNameConversionRate);
					if (conversionRtCol != null && conversionRtCol.IsChanged)
					{
						Guid currencyUid = currencyArgs.UpdatedObject.UID;
						// The default currency's UID is only recorded when the job carries
						// DefaultCurrencyInfo.
						if (hasDefaultCurrency && ((Currency)currencyArgs.UpdatedObject).IsJobDefault)
						{
							newDefaultCurrencyUID = currencyUid;
						}
						double oldConversionRt = (double)conversionRtCol.OldValue;
						double newConversionRt = (double)conversionRtCol.NewValue;
						// The ratio is new rate divided by old rate, so a change from 2 to 3 gives
						// 1.5. An old rate of 0 gives 0 instead of a division by zero.
						double newOldConversionRt = (oldConversionRt == 0) ? 0 : newConversionRt / oldConversionRt;
						oldToNewConversionRate[currencyUid] = newOldConversionRt;
					}
				}
				
				// If this job has a default currency, and we haven't found it above, then it must have been a new currency
				// for the job
				if (hasDefaultCurrency && newDefaultCurrencyUID == Guid.Empty)
				{
					// Only the first created currency flagged as job default is used. It has no
					// old rate, so its own conversion rate is stored as the value.
					foreach (BusinessObjectCreatedEventArgs currencyArgs in args.CreatedArgsList)
					{
						if (((Currency)currencyArgs.CreatedObject).IsJobDefault)
						{
							newDefaultCurrencyUID = currencyArgs.CreatedObject.UID;
							oldToNewConversionRate[newDefaultCurrencyUID] = ((Currency)currencyArgs.CreatedObject).ConversionRate;
							break;
						}
					}
				}
				// The conversion is skipped when no rate changed and no default currency was
				// created.
				if (oldToNewConversionRate.Count > 0)
				{
					BusinessObjectManager.Instance.ConvertCurrencyDependentColumnValues(args.Job, newDefaultCurrencyUID, oldToNewConversionRate);
				}
			}
			
		}
		#endregion

		#endregion

		#region IsCurrencyFormatChanged
		/// <summary>
		/// Determines whether or not currency format columns have changed. This method returns true if:
		/// 
		///     Code, Decimal Separator, Digit Group Separator, Positive Value Pattern, Negative Value Pattern
		///     Or Digit Group Size changed.
		/// </summary>
		static public bool IsCurrencyFormatChanged(BusinessObjectUpdatedEventArgs args)
		{
			// Conversion rate and name are not format columns, so changes to those alone give
			// false.
			return (args.Contains(Currency.ColumnNameCode) ||
			 args.Contains(Currency.ColumnNameDecimalSeparator) ||
			 args.Contains(Currency.ColumnNameDigitGroupingSeparator) ||
             args.Contains(Currency.ColumnNamePositiveValuePattern) ||
             args.Contains(Currency.ColumnNameNegativeValuePattern) ||
             args.Contains(Currency.ColumnNameDigitGroupSize));
		}
		#endregion

		#region Drop downs

		protected override object[] GetPredefinedValuesInternal(string columnName)
		{
			// Supplies the drop-down lists. Both separator text columns share one list, and any
			// other column falls back to the base class.
			switch (columnName)
			{
				case Currency.ColumnNameCode:
					// This list holds symbol entries, which ConvertColumnValue and
					// ValidatePredefinedValue reduce to codes.
					return CurrencyUtils.CurrencySymbols;

				case Currency.ColumnNamePositiveValuePatternText:
					return CurrencyUtils.PositiveValuePatternDescriptions;

				case Currency.ColumnNameNegativeValuePatternText:
					return CurrencyUtils.NegativeValuePatternDescriptions;

				case Currency.ColumnNameDecimalSeparatorText:
				case Currency.ColumnNameDigitGroupingSeparatorText:
					return CurrencyUtils.SeparatorDescriptions;

				case Currency.ColumnNameDigitGroupSizeText:
					return CurrencyUtils.DigitGroupSizeDescriptions;

				default:
					return base.GetPredefinedValuesInternal(columnName);
			}
		}


		#endregion


		#region Drag and drop
		public override TalvoNix.JobServices.BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			// Dropping a Currency onto its own job copies it, and dropping it from another job
			// moves it; any other source gives None.
			TalvoNix.JobServices.BusinessObjectFactory.InsertActionFlags rval = BusinessObjectFactory.InsertActionFlags.None;
			if (source is Currency)
			{
				if (((Currency)source).JobAttachedTo == job)
				{
					rval = InsertActionFlags.Copy;
				}
				else
				{
					rval = BusinessObjectFactory.InsertActionFlags.Move;
				}
			}
			return rval;
		}

		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
		{
			// The batch is always closed in finally, even if a clone throws.
			BeginBatchOperation(job);
			try
			{
				ArrayList rval = new ArrayList();
				foreach (object objectToInsert in objects)
				{
					if (objectToInsert is Currency)
					{
						// CloneTo receives true when the action includes the Copy flag.
						// Non-currency objects and null clone results are left out of the returned
						// list.
						object newValue = ((Currency)objectToInsert).CloneTo(job, ((action & BusinessObjectFactory.InsertActionFlags.Copy) > 0));
						if (newValue != null)
						{
							rval.Add(newValue);
						}
					}
				}
				return rval;
			}
			finally
			{
				EndBatchOperation(job);
			}
		}
		#endregion

		#region HandleJobsUpdated
		/// <summary>
		/// For each ready job whose default currency name changed, moves the IsJobDefault flag from
		/// the old currency to the new one inside a batch and then updates the cache. The event is
		/// raised for all changed jobs only after the loop.
		/// </summary>
		void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs args)
		{
			List<Job> changedJobs = new List<Job>();
			foreach (BusinessObjectUpdatedEventArgs jobArgsX in args.UpdatedArgsList)
			{
				Job job = (Job)jobArgsX.UpdatedObject;
				if (job.IsJobReady)
				{
					BusinessObjectUpdatedEventArgs.Column defaultCurrNameCol = jobArgsX.GetColumn(Job.ColumnNameDefaultCurrencyName);
					if (defaultCurrNameCol != null && defaultCurrNameCol.IsChanged)
					{
						BeginBatchOperation(job);
						// Either lookup may return null, and that flag change is then skipped; a
						// null new default is still cached.
						Currency oldDefaultCurrency = GetCurrency(job, (string)defaultCurrNameCol.OldValue);
						if (oldDefaultCurrency != null)
						{
							oldDefaultCurrency.IsJobDefault = false;
						}
						Currency newDefaultCurrency = GetCurrency(job, (string)defaultCurrNameCol.NewValue);
						if (newDefaultCurrency != null)
						{
							newDefaultCurrency.IsJobDefault = true;
						}
						EndBatchOperation(job);
						// The cache is updated after the batch has ended.
						lock (mCurrenciesLock)
						{
							mDefaultCurrencies[job] = newDefaultCurrency;
						}
						changedJobs.Add(job);
					}
				}
			}
			OnJobDefaultCurrencyChanged(changedJobs);
		}
		
		#endregion

		#region OnJobDefaultCurrencyChanged
		void OnJobDefaultCurrencyChanged(ICollection<Job> jobs)
		{
			// Subscribers are checked once, then the event is raised for each job in list order;
			// an empty list raises nothing.
			if (JobDefaultCurrencyChanged != null)
			{
				foreach (Job job in jobs)
				{
					JobDefaultCurrencyChanged(job);
				}
			}
		}
		#endregion



		#region HandleJobReady

		public override void HandleJobReady(Job job)
		{
			// Order: base handling first, then the per-job change handler, then both caches are
			// filled.
			base.HandleJobReady(job);
			AddCurrenciesChangedHandler(job);
			Currency jobDefaultCurrency = null;
			lock (mCurrenciesLock)
			{
				string displayCurrencyName = AppConfiguration.Instance.GetDisplayCurrencyName(job.Code);
				if (string.IsNullOrEmpty(displayCurrencyName))
				{
					mDisplayCurrencies[job] = null;
				}
				else
				{
					mDisplayCurrencies[job] = GetCurrency(job, displayCurrencyName);
				}
				Guid nullGuid = Guid.Empty;
				// A DefaultCurrencyUID of Guid.Empty caches null as the default without a lookup.
				jobDefaultCurrency = (nullGuid.Equals(job.DefaultCurrencyUID) ? null : GetCurrency(job, job.DefaultCurrencyUID));
				mDefaultCurrencies[job] = jobDefaultCurrency;
			}
			// Logged only when the job also has no DefaultCurrencyInfo for HandlePostJobReady to
			// apply.
			if (jobDefaultCurrency == null && job.DefaultCurrencyInfo == null)
			{
				LogManager.Log(Level.Debug, "HandleJobReady(): Default Currency is null for job '{0}'", job.Code);
			}
		}
		#endregion

		#region HandlePostJobReady

		/// <summary>
		/// Applies the job's base and default currency info in one batch that is closed in finally.
		/// Rebasing runs before the default is chosen, and the method does nothing when both infos
		/// are null.
		/// </summary>
		public override void HandlePostJobReady(Job job)
		{
			if ((job.BaseCurrencyInfo != null) || (job.DefaultCurrencyInfo != null))
			{
				try
				{
					BeginBatchOperation(job);
					if (job.BaseCurrencyInfo != null)
					{
						CurrencyInfo jobCurrency = job.BaseCurrencyInfo; // in start currency / base currency

						// Start a process that will rebase all conversions rates
						// one of three cases result: The start currency is not in the system,
						// its in the system but not the system base, or its in the system and is the system base.

						double convertRate = jobCurrency.ConversionRate;
						Currency startCurrency = GetCurrency(job, jobCurrency.Name);
						if (startCurrency == null)
						{
							// Create a currency based on it but with a conversion rate of 1 and set its system base to true.
							CurrencyInfo newBaseCurrency = (CurrencyInfo)jobCurrency.Clone();
							// The created start currency always gets rate 1, whatever rate the job
							// info carried.
							newBaseCurrency.ConversionRate = 1;
							startCurrency = CreateCurrency(job, newBaseCurrency);
							if (convertRate < 0)
							{
								convertRate = -convertRate; // if negative, the start currency was in BASE
							}
						}
						else
						{
							if (convertRate < 0)
							{
								// if negative start currency was in QUOTE we need to force it into BASE since calc requires this
								convertRate = GetGoodValue(1 / startCurrency.ConversionRate);
							}
						}
						// With convertRate 2, a currency at 0.5 becomes 1.0. The start currency is
						// set to 1 and marked as system base, and every other currency loses that
						// flag.
						foreach (Currency curr in GetBusinessObjects(job))
						{
							if (curr == startCurrency)
							{
								curr.IsSystemBase = true;
								curr.ConversionRate = 1;
							}
							else
							{
								curr.IsSystemBase = false;
								curr.ConversionRate = curr.ConversionRate * convertRate;
							}
						}
					}
					if (job.DefaultCurrencyInfo != null)
					{
						CurrencyInfo jobDefaultCurrency = job.DefaultCurrencyInfo;

						Currency newDefault = GetCurrency(job, jobDefaultCurrency.Name);
						if (newDefault == null)
						{
							newDefault = CreateCurrency(job, jobDefaultCurrency);
						}
						// just to fire an event to update the forms
						newDefault.OnBusinessObjectUpdated(Currency.ColumnNameConversionRate, 1.0, newDefault.ConversionRate, true);
						// Afterwards only newDefault has IsJobDefault set to true.
						foreach (Currency currency in GetBusinessObjects(job))
						{
							currency.IsJobDefault = (currency == newDefault);
						}
						lock (mCurrenciesLock)
						{
							mDefaultCurrencies[job] = newDefault;
						}
					}
				}
				finally
				{
					// Send the columns changed event to everyone
					EndBatchOperation(job);
				}
			}
		}
		#endregion


		#region HandleJobClosing

		public override void HandleJobClosing(Job job)
		{
			// Clears the caches and the change handler before base closing, the reverse of the
			// order in HandleJobReady.
			lock (mCurrenciesLock)
			{
				mDisplayCurrencies.Remove(job);
				mDefaultCurrencies.Remove(job);
			}
			RemoveCurrenciesChangedHandler(job);
			base.HandleJobClosing(job);
		}

		#endregion

		#endregion
		#region UpgradeData

		/// <summary>
		/// Upgrades the given table (with data as it was formatted for the job with the specified version number) to the current
		/// version number.
		/// </summary>
		/// <param name="job">The <see cref="Job"/> that owns the data.</param>
		/// <param name="originalVersionNumber">The version number for the data in the DataTable.</param>
		/// <param name="table">The current data in the version from the database.</param>
		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// Rows older than 10.1 get their format columns filled. The patterns come from the
			// IsSymbolAfterValue column when present, or false otherwise; separators and group
			// size come from the invariant culture, giving '.', ',' and 3.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.1"))
			{
				// Versions older than 10.1 didn't have the new fields, need to fill them in with reasonable values.
				foreach (DataRow row in table.Rows)
				{
					// Deleted and detached rows are skipped, because their values cannot be
					// written.
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						bool isSymbolAfterValue = false;
						// This column no longer exists, so check first
						if (table.Columns.Contains("IsSymbolAfterValue"))
						{
							isSymbolAfterValue = DataAccessManager.GetSafeDbBool(row["IsSymbolAfterValue"]);
						}
						row["PositiveValuePattern"] = CurrencyUtils.GetDefaultPositiveValuePattern(isSymbolAfterValue);
						row["NegativeValuePattern"] = CurrencyUtils.GetDefaultNegativeValuePattern(isSymbolAfterValue);
						row["DecimalSeparator"] = System.Globalization.NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator;
						row["DigitGroupingSeparator"] = System.Globalization.NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;
						row["DigitGroupSize"] = System.Globalization.NumberFormatInfo.InvariantInfo.CurrencyGroupSizes[0];
					}
				}
			}
			// For data older than 13.1, rows with code '[En' take the code of the first
			// system-base row.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "13.1"))
			{
				//Current Symbol is being overwritten but previous Symbol is cloned from base(simplify for database process), need to adjust code for '[En' record. 
				DataRow[] baseRows = table.Select("IsSystemBase=true");
				DataRow[] enRows = table.Select("Code = '[En'");
				if (enRows.Length > 0)
				{
					foreach (DataRow row in enRows.Where(row => row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached))
					{
						row["Code"] = baseRows[0]["Code"];
                    }
				}
			}
		}
		#endregion

		/// <summary>
		/// Indicates whether or not the Budget Default Currency is locked i.e. in use
		/// </summary>
		/// <returns>Indicates whether or not the Budget Default Currency is locked i.e. in use </returns>
		internal static bool IsLocked(Currency currency)
		{
			return OnIsUsedInBudget(currency);
		}

	}
}
