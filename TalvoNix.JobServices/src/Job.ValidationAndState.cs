/*
 * Provides the column-level rules for a job: which columns are locked, how a proposed value is
 * checked or rewritten before it is stored, and how stored values are turned back into display
 * text. When a column is edited, IsColumnReadOnly decides whether the edit is allowed.
 * PreProcessDataColumnEvent then runs the base validation followed by a per-column branch, which
 * may reject the value, record errors through ValidateNumericValue, prompt the user, or replace
 * the value passed by ref. GetDisplayColumnValueEx reverses some of those rewrites, such as
 * geographic IDs and schedule tag values. The rest exposes the job's load, upgrade, dirty and
 * authorization state, and caches its status object in mJobStatus.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.UtilityServices.Configuration;
using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;

namespace TalvoNix.JobServices
{
	public partial class Job : BusinessObject, IBenchmarkJobSettings
	{
		#region Initialization
		/// <summary>
		/// The job-specific locks below apply only off the business-object thread; on that thread
		/// only the base decision counts. Each rule returns true as soon as it matches. A column no
		/// rule locks falls through to the base result.
		/// </summary>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			if (!BusinessObjectFactory.IsBusinessObjectThread)
			{
				// A job whose AppVersion is older than the current version is wholly read-only
				// until it is upgraded.
				if (IsUpgradeNeeded)
					return true;

				if (columnName == "AutoArchiveFilename" && AppConfiguration.Instance.IsNetworkDeployment)
					return true;

				if (columnName == "IsAutoSaveEnabled")
				{
					// This returns for IsAutoSaveEnabled in both cases, so neither the later rules
					// nor the base class are consulted for it. The column is locked in cloud
					// deployments or when a forced save interval of 0 is configured.
					return AppConfiguration.Instance.IsCloudDeployment || (AppConfiguration.Instance.ForceSaveIntervalMinutes == 0);
				}

				if (!IsLoaded)
				{
					// An unloaded job that anyone has open (NumberOfUsersInJob > 0) is fully
					// locked. Otherwise the factory decides column by column.
					if (IsInUse || ((JobFactory)mFactory).IsColumnReadOnlyInUnloadedJob(columnName))
						return true;
				}

				if (IsManualSchedule && columnName == "ScheduleCurrencyUID")
					return true;

				// These settings are editable only while AutoCalcMaintenanceLaborManHours is on.
				if ((columnName == "DefaultMaintenanceLaborAssemblyUID") || (columnName == "ShowMaintenanceLaborManHoursOnCbs") ||
					(columnName == "IsMaintenanceShiftArrangementsStandard") || (columnName == "IsMaintenanceShiftArrangementsCostItem") ||
					(columnName == "IsMaintenanceShiftArrangementsCustom"))
				{
					if (!AutoCalcMaintenanceLaborManHours)
						return true;
				}

				if ((columnName == "MaintenanceWorkHoursPerShift") || (columnName == "MaintenancePayHoursPerShift") ||
					(columnName == "MaintenanceWageScale1") || (columnName == "MaintenanceWageScale2") ||
					(columnName == "MaintenanceWageScale3"))
				{
					// Shift detail values also need custom shift arrangements. Both flags must be
					// set, or the column is locked.
					if (!AutoCalcMaintenanceLaborManHours || !IsMaintenanceShiftArrangementsCustom)
						return true;
				}

				if (AppConfiguration.Instance.IsCloudDeployment)
				{
					// In cloud deployments, access restriction and protection cannot be edited
					// here.
					if ((columnName == "RestrictAccess") || (columnName == "IsProtectionEnabled") || (columnName == "ProtectionPassword"))
						return true;
				}
			}

			return base.IsColumnReadOnly(columnName, inputSource);
		}

		/// <summary>
		/// Per-column checks run only if the base validation passed. A column that matches no
		/// branch keeps the base result. A branch may set isValid to false, add errors to
		/// validationResult, or replace proposedValue with the form that is actually stored.
		/// </summary>
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			bool isValid = base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);

			if (isValid)
			{
				if (columnName == "Description")
				{
					string description = (string)proposedValue;

					// Only full Environment.NewLine sequences are replaced. For example, "Bridge"
					// + NewLine + "Deck" becomes "Bridge Deck", while a lone line feed on a
					// platform whose NewLine differs is kept.
					if ((description != null) && (description.IndexOf(Environment.NewLine) > -1))
					{
						proposedValue = description.Replace(Environment.NewLine, " ");
					}
				}
				else if (columnName == "PayItemLocked" && (proposedValue is bool) && (bool)proposedValue)
				{
					// Only locking (a true value) is checked; unlocking passes. The factory can
					// veto the change. If it agrees and a UI is available, Cancel in the warning
					// dialog also rejects it.
					isValid = ((JobFactory)mFactory).OnPayItemLockedChanging(this, ref validationResult);

					if (isValid && !BusinessObjectFactory.IsBusinessObjectThread)
					{
						using (var promptForm = new DetailedInformationForm(UIContent.WarningMessage, UIContent.JobPayItemLockedMessage1,
							UIContent.JobPayItemLockedMessage2, UIContent.JobPayItemLockedDetails))
						{
							if (promptForm.ShowDialog() == DialogResult.Cancel)
								isValid = false;
						}
					}
				}
				//Check Latitude value
				else if (columnName == "Latitude")
				{
					isValid = ValidateNumericValue(columnName, Convert.ToDouble(proposedValue), validationResult, true, -90.0, 90.0);
				}
				//Check Longitude value
				else if (columnName == "Longitude")
				{
					isValid = ValidateNumericValue(columnName, Convert.ToDouble(proposedValue), validationResult, true, -180.0, 180.0);
				}
				//Check non-negative values
				else if ((columnName == "StandardTax") || (columnName == "DBE") || (columnName == "MBE") || (columnName == "WBE") ||
					(columnName == "OBE1") || (columnName == "OBE2") || (columnName == "OBE3") || (columnName == "OBE4") ||
					(columnName == "OBE5") || (columnName == "OBE6") || (columnName == "OBE7") || (columnName == "OptWorkDays") ||
					(columnName == "OwnersEstimate") || (columnName == "LiquidDamages") ||
					(columnName == "Duration") || (columnName == "ContractDuration"))
				{
					// The three-argument overload only rejects negatives, since its upper bound is
					// double.MaxValue.
					isValid = ValidateNumericValue(columnName, (double)proposedValue, validationResult);
				}
				else if (columnName == "MaintainCBSLevel")
				{
					isValid = ValidateNumericValue(columnName, Convert.ToDouble(proposedValue), validationResult);
				}
				else if ((columnName == "PricePrecision"))
				{
					isValid = ValidateNumericValue(columnName, Convert.ToDouble(proposedValue), validationResult, true, -15.0, 15.0);
				}
				//Check values between 0 and 24.  WorkHoursPerShift is not allowed to be 0 always, but other job columns are.
				else if ((columnName == "WorkHoursPerShift") || (columnName == "PayHoursPerShift") || (columnName == "MaintenanceWorkHoursPerShift") ||
					(columnName == "MaintenancePayHoursPerShift"))
				{
					// The bounds are inclusive, so 0 and 24 pass. A value of -1 gets the
					// negative-value message, and 25 gets the 0–24 range message.
					isValid = ValidateNumericValue(columnName, (double)proposedValue, validationResult, false, 0, 24);
				}
				else if (columnName == "ShiftsPerDay")
				{
					// Zero is not negative, so ShiftsPerDay = 0 reaches the range check and is
					// reported as outside 1–5.
					isValid = ValidateNumericValue(columnName, (double)proposedValue, validationResult, false, 1.0, 5.0);
				}
				else if (columnName == "DaysPerWeek")
				{
					isValid = ValidateNumericValue(columnName, (double)proposedValue, validationResult, false, 1.0, 7.0);
				}
				//Check values between 1 and 31
				else if ((columnName == "SubmitToOwnerDay") || (columnName == "SubmitToYouDay"))
				{
					isValid = ValidateNumericValue(columnName, Convert.ToDouble(proposedValue), validationResult, false, 1, 31);
				}
				else if ((columnName == "SubmitToOwnerDays") || (columnName == "SubmitToYouDays") ||
					(columnName == "SubmitToOwnerWeeks") || (columnName == "SubmitToYouWeeks"))
				{
					// Counts of days or weeks must be 1 to 3650. The cash-delay columns below
					// allow 0 at the low end.
					isValid = ValidateNumericValue(columnName, Convert.ToDouble(proposedValue), validationResult, false, 1, 3650);
				}
				else if ((columnName == "DaysBeforeCashReceived") || (columnName == "DaysBeforeCashPaid"))
				{
					isValid = ValidateNumericValue(columnName, Convert.ToDouble(proposedValue), validationResult, false, 0, 3650);
				}
				//Check values between 0 and 100
				else if ((columnName == "OwnerRetainRate") || (columnName == "YourRetainRate"))
				{
					isValid = ValidateNumericValue(columnName, Convert.ToDouble(proposedValue), validationResult, false, 0, 100.0);
				}
				//Check values between 0 and 100
				else if (columnName.StartsWith("WageScale"))
				{
					// A prefix match. MaintenanceWageScale1 to MaintenanceWageScale3 do not start
					// with "WageScale", so they are not checked here.
					isValid = ValidateNumericValue(columnName, (double)proposedValue, validationResult, false, 0.0, 100.0);
				}
				else if (columnName == "IsProtectionEnabled")
				{
					// Turning protection off while a password is set requires unlocking with that
					// password. Turning it on, or turning it off with no password, passes.
					if (IsProtectionEnabled && !(bool)proposedValue && !string.IsNullOrEmpty(ProtectionPassword))
						isValid = InputController.Instance.TryToUnlock(this, ProtectionPassword, null);
				}
				else if (columnName == "ProtectionPassword")
				{
					string newValue = (string)proposedValue;
					// A null password skips the length check. Any other value must be 6 to 15
					// characters long, and an out-of-range value returns at once, so no unlock
					// prompt is shown.
					if (newValue != null)
					{
						if (newValue.Length < 6 || newValue.Length > 15)
						{
							isValid = false;
							validationResult.AddError(columnName, UIContent.JobColumnCaptionEstimateProtectionPassword,
								string.Format(UIContent.ValidateStringLengthRange, 6, 15));
							return isValid;
						}
					}
					string protectionPassword = ProtectionPassword;
					// When a password already exists, re-entering the same value is rejected
					// without an error, and TryToUnlock is then not called because of
					// short-circuiting. Any other change requires the original password.
					if (!string.IsNullOrEmpty(protectionPassword) && (newValue == protectionPassword ||
						!InputController.Instance.TryToUnlock(this, protectionPassword, UIContent.JobPromptOriginalEstimateProtectionPassword)))
					{
						isValid = false;
					}
				}
				else if (columnName == "SchedulePassword")
				{
					// Null skips both checks. Longer than 15 characters is an error, and an
					// unchanged value is rejected silently.
					if (proposedValue != null)
					{
						string newValue = (string)proposedValue;

						if (newValue.Length > 15)
						{
							isValid = false;
							validationResult.AddError(columnName, string.Format(UIContent.JobColumnCaptionSchedulePassword, Schedule), string.Format(UIContent.ValidateStringMaxLength, 15));
						}
						else if (newValue == SchedulePassword)
						{
							isValid = false;
						}
					}
				}
				else if (DrarotroScheduleHelper.ScheduleTagColumnNameMap.ContainsKey(columnName))
				{
					// The editor supplies a ScheduleTagChoice. The value is cleared first, so any
					// other input is stored as null. Header entries are rejected. Other choices
					// are replaced by their stored string.
					DrarotroScheduleHelper.ScheduleTagChoice fieldChoice = proposedValue as DrarotroScheduleHelper.ScheduleTagChoice;
					proposedValue = null;
					if (fieldChoice != null)
					{
						if (fieldChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.Header)
						{
							isValid = false;
						}
						else
						{
							proposedValue = fieldChoice.GetStoredValue();

							if (fieldChoice.IsCustomField)
							{
								// A custom field must not repeat another schedule tag column. The
								// stored value is compared ignoring case, while the display name
								// is compared with the default case-sensitive compare. Each clash
								// adds its own error.
								foreach (string columnName2 in DrarotroScheduleHelper.JobScheduleTagColumnNames)
								{
									if (columnName2 != columnName)
									{
										if (string.Compare(proposedValue as string, GetColumnString(columnName2), true) == 0 ||
											string.Compare(fieldChoice.Name, GetDisplayColumnValue(columnName2) as string) == 0)
										{
											isValid = false;
											string caption = DrarotroScheduleHelper.GetCostItemTagCaption(columnName, false);
											validationResult.AddError(columnName, caption, UIContent.JobErrorValidateScheduleTagDuplicate);
										}
									}
								}
							}
						}
					}
				}
				else if (columnName == "Country" || columnName == "State" || columnName == "OptState")
				{
					// Accepts a GeographicName or text. Text matching the current value's caption
					// or ToString, ignoring case, sets isValid to false while still resolving to
					// the current ID. Other text is matched against the states of the job's
					// Country (for State) or the factory's predefined values.
					GeographicName newValue = proposedValue as GeographicName;
					if (newValue == null)
					{
						string proposedString = proposedValue as string;
						GeographicName currentValue = GeographicName.LoadFromID(GetColumnString(columnName));
						if (currentValue != null &&
							(string.Equals(currentValue.Caption, proposedString, StringComparison.CurrentCultureIgnoreCase) ||
							string.Equals(currentValue.ToString(), proposedString, StringComparison.CurrentCultureIgnoreCase)))
						{
							newValue = currentValue;
							isValid = false;
						}
						else
						{
							object[] values;
							if (columnName == "State")
								values = GeographicName.GetStates(Country);
							else
								values = mFactory.GetPredefinedValues(columnName);
							newValue = values.OfType<GeographicName>().FirstOrDefault(x => string.Equals(x.ToString(), proposedString, StringComparison.CurrentCultureIgnoreCase));

							// Only OptState falls back to matching on Caption. If nothing matches,
							// proposedValue stays the raw text. A match is stored as its ID, which
							// GetDisplayColumnValueEx turns back into a caption.
							if (newValue == null && columnName == "OptState")
								newValue = values.OfType<GeographicName>().FirstOrDefault(x => string.Equals(x.Caption, proposedString, StringComparison.CurrentCultureIgnoreCase));
						}
					}

					if (newValue != null)
						proposedValue = newValue.ID;
				}
				else if (columnName == "AutoArchiveFilename")
				{
					if (!BusinessObjectFactory.IsBusinessObjectThread)
					{
						string stringValue = (string)proposedValue;
						// The utility may rewrite the filename through its ref argument, and that
						// rewritten text is what gets stored.
						isValid = Utility.ValidateAutoArchiveFilename(Code, ref stringValue, validationResult, false);
						proposedValue = stringValue;
					}
				}
				else if (columnName == "IsMaintainingCBSStructure")
				{
					if (!BusinessObjectFactory.IsBusinessObjectThread && IsMaintainingCBSStructure
						&& !(bool)proposedValue)
					{
						// Only turning the option from on to off prompts. The default button is
						// No, and answering No keeps the structure option on.
						if (DialogResult.No == TalvoNix.UserInterface.Utility.MessageBoxShow(UIContent.JobMaintainCBSStructureOffWarning,
							UIContent.Attention, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
						{
							isValid = false;
						}
					}
				}
				else if (columnName == "StatusUID")
				{
					// The status change itself is never rejected here. If the ProjectControls
					// module is present and change tracking could start but has not, the user is
					// offered to switch it on. A Yes answer is sent through the factory as a
					// separate TrackingChanges edit.
					if (!BusinessObjectFactory.IsBusinessObjectThread && SecurityManager.Instance.HasModule(ModuleFlags.ProjectControls) &&
						CanTrackChanges && !TrackingChanges && (DialogResult.Yes == Utility.MessageBoxShow(UIContent.PromptActivatePBSChangesLogShort, UIContent.ActivatePbsChangesLogQuestion, MessageBoxButtons.YesNo, MessageBoxIcon.Question)))
					{
						bool processed;
						mFactory.ProcessDataColumnEvent(this, "TrackingChanges", true, InputSource.Normal, out processed);
					}
				}
				else if (columnName == "IsTrackingByAccount" || columnName == "IsUsingCbsCodes" || columnName == "IsUsingPhaseCodes")
				{
					// Only enabling a mode asks the factory whether it is possible. The second
					// argument tells the factory whether the mode is account tracking.
					if ((bool)proposedValue && !((JobFactory)mFactory).OnIsJobTrackingModePossible(this, columnName == "IsTrackingByAccount"))
						isValid = false;
				}
				else if (columnName == PhaseCodeStartingNumberResponseCode)
				{
					// The unboxing cast needs a boxed int. The value must be 0 to
					// MaxPhaseCodeStartingNumber inclusive.
					isValid = ValidateNumericValue(columnName, (int)proposedValue, validationResult, false, 0.0, MaxPhaseCodeStartingNumber);
				}
				else if (columnName == "BorrowRate" || columnName == "EarnRate")
				{
					// Borrow and earn rates may be negative, down to -100.
					isValid = ValidateNumericValue(columnName, (double)proposedValue, validationResult, true, -100.0, 100.0);
				}
				else if (columnName == "IsTrackingAllowedBasedOnItemSettings")
				{
					if ((bool)proposedValue && !((JobFactory)mFactory).OnSwitchJobTrackingToAutoStatus(this, true, true))
						isValid = false;
				}
				else if ((columnName == "CashFlowPeriod") && !BusinessObjectFactory.IsBusinessObjectThread)
				{
					// The warning appears only if at least one cost item has resource periods. Any
					// answer other than Yes keeps the old period; with zero such items no prompt
					// appears.
					int periodCountBeforeChange = BusinessObjectManager.Instance.GetFactory("CostItems").
						GetBusinessObjectsCount(this, "HasResourcePeriods", true);

					if ((periodCountBeforeChange > 0) &&
						(Utility.MessageBoxShow(UIContent.JobChangeCashFlowPeriodWarning, UIContent.Attention, MessageBoxButtons.YesNo) != DialogResult.Yes))
					{
						isValid = false;
					}
				}
			}

			return isValid;
		}

		/// <summary>
		/// With min at double.MinValue and max at double.MaxValue, the max-only branch can never
		/// fail, so only negatives are rejected.
		/// </summary>
		private bool ValidateNumericValue(string columnName, double newValue, ValidationResult result)
		{
			return ValidateNumericValue(columnName, newValue, result, false, double.MinValue, double.MaxValue);
		}

		/// <summary>
		/// The checks run in order and at most one error is added per call: negative (when
		/// negatives are disallowed), then maximum only (when min is double.MinValue), then the
		/// full inclusive range. For example, Longitude = -200 allows negatives, so it reaches the
		/// range check and reports -180 to 180.
		/// </summary>
		private bool ValidateNumericValue(string columnName, double newValue, ValidationResult result, bool allowNegatives, double min, double max)
		{
			bool isValid = true;

			if (!allowNegatives && newValue < 0.0)
			{
				isValid = false;
				string columnCaption = GetValidationColumnCaption(mFactory.GetColumnInfo(columnName));
				result.AddError(columnName, columnCaption, string.Format(UIContent.ValidateNumericNegative));
			}
			else if (min == double.MinValue && newValue > max)
			{
				isValid = false;
				ColumnInfo info = mFactory.GetColumnInfo(columnName);
				string columnCaption = GetValidationColumnCaption(info);
				// The limits are formatted with the column's own decimal precision and field
				// format, so the message matches how the column is displayed.
				string formatString = DecimalPrecisionController.GetFormatString(info.DecimalPrecision, info.FieldFormat);
				string maxText = max.ToString(formatString);
				result.AddError(columnName, columnCaption, string.Format(UIContent.ValidateNumericMax, maxText));
			}
			else if (newValue < min || newValue > max)
			{
				isValid = false;
				ColumnInfo info = mFactory.GetColumnInfo(columnName);
				string columnCaption = GetValidationColumnCaption(info);
				string formatString = DecimalPrecisionController.GetFormatString(info.DecimalPrecision, info.FieldFormat);
				string minText = min.ToString(formatString);
				string maxText = max.ToString(formatString);
				result.AddError(columnName, columnCaption, string.Format(UIContent.ValidateNumericRange, minText, maxText));
			}

			return isValid;
		}
		/// <summary>
		/// An empty or missing caption falls back to the column name formatted as words.
		/// </summary>
		private string GetValidationColumnCaption(ColumnInfo info)
		{
			if (string.IsNullOrEmpty(info.mCaption))
				return Utility.FormatWord(info.mColumnName);
			else
				return info.mCaption;
		}
		#endregion

		#region Properties
		#region Misc
		internal bool IsInternalUpgrade
		{
			get; set;
		}

		public bool IsUpgradeNeeded
		{
			// When true, IsColumnReadOnly locks every column off the business-object thread.
			get { return BidBuildVersion.IsVersionOlder(this.AppVersion, AppConfiguration.CurrentVersion); }
		}

		internal bool IsRestoring
		{
			get; set;
		}

		public bool IsUpgradeBackupNeeded
		{
			// New jobs and jobs being restored are not backed up before upgrading.
			get { return !this.IsNew && !this.IsRestoring; }
		}

		public bool IsCurrencyUpgradeNeeded
		{
			get
			{
				// True only when the job predates version 10.0 and still has no default currency
				// name.
				return
					BidBuildVersion.IsVersionOlder(this.AppVersion, "10.0")
					//It's possible we hit this case if the user started upgrading and
					//then changed the version of the job, or if some other problem
					//occurred while upgrading.
					&& string.IsNullOrEmpty(this.DefaultCurrencyName);
			}
		}

		public bool IsVersionTooNew
		{
			get
			{
				return JobValidationUtilities.IsVersionTooNew(AppVersion);
			}
		}

		/// <summary>
		/// The recalculation flags below are read-only views of private fields; this part defines
		/// no setter for them.
		/// </summary>
		public bool NeedsTaxedResourcesRecalculated
		{
			get { return mNeedsTaxedResourcesRecalculated; }
		}

		public bool NeedsLaborRatesRecalculated
		{
			get { return mNeedsLaborRatesRecalculated; }
		}

		public bool NeedsResourceDeterminantsRecalculated
		{
			get { return mNeedsResourceDeterminantsRecalculated; }
		}

		public bool NeedsSuppliesCostsShuffle
		{
			get { return mNeedsSuppliesCostsShuffle; }
		}

		public bool NeedsUnitOfMeasureWork
		{
			get { return mNeedsUnitOfMeasureWork; }
		}

		public bool NeedsCurrencyWork
		{
			// True whenever a base currency info is assigned; assigning null through
			// BaseCurrencyInfo makes it false.
			get { return mBaseCurrencyInfo != null; }
		}

		public CurrencyInfo BaseCurrencyInfo
		{
			get { return mBaseCurrencyInfo; }
			set { mBaseCurrencyInfo = value; }
		}

		public CurrencyInfo DefaultCurrencyInfo
		{
			get { return mDefaultCurrencyInfo; }
			set { mDefaultCurrencyInfo = value; }
		}

		public bool IsLiveJob
		{
			get { return mIsLiveJob; }
		}

		public bool IsThin
		{
			get { return mJobState == JobState.Thin; }
		}

		public bool IsLoading
		{
			get { return mJobState == JobState.Loading; }
		}

		public bool IsLoaded
		{
			get
			{
				// Thin and Loading states count as not loaded. A job that is loaded on behalf of
				// another job counts as loaded only on the business-object thread.
				return (mJobState == JobState.Loaded || mJobState == JobState.Ready) &&
					(!IsLoadedForAnotherJob || BusinessObjectFactory.IsBusinessObjectThread);
			}
		}

		public bool IsJobReady
		{
			get { return mJobState == JobState.Ready; }
		}

		/// <summary>
		/// Snapshots are never dirty. For other jobs, the own dirty flag is used, or, when the job
		/// is loaded and live, the factory's check.
		/// </summary>
		public bool IsJobDirty
		{
			//When editing a job, also consider updating IsJobDirty!
			get { return !this.IsSnapshot && (this.IsDirty || (IsLoaded && IsLiveJob && JobFactory.GetFactory().OnJobIsDirty(this))); }
		}

		public bool IsLibraryJob
		{
			// The call is made on the constant, so a null Code returns false instead of throwing.
			get { return LibraryJobCode.Equals(this.Code); }
		}

		public bool IsBidMaster
		{
			get { return BidMaster.Instance == this; }
		}

		public bool IsUserAuthorized
		{
			// The local-user path uses the cached IsUserSecurityAdmin flag. The public overload
			// for another user looks up admin status for that user.
			get { return GetIsUserAuthorized(true, DirectoryEntryInfo.GetCurrentUser()); }
		}

		public bool GetIsUserAuthorized(DirectoryEntryInfo userInfo)
		{
			return GetIsUserAuthorized(false, userInfo);
		}

		/// <summary>
		/// Security admins, and every user of a job without RestrictAccess, are authorized.
		/// Otherwise the user must be a member of a SID listed in the job's users: held in memory
		/// if the job is loaded, or read from its Users table if not.
		/// </summary>
		private bool GetIsUserAuthorized(bool isLocalUser, DirectoryEntryInfo userInfo)
		{
			bool isAuthorized = true;

			bool isSecurityAdmin = (isLocalUser && BusinessObjectFactory.IsUserSecurityAdmin);
			if (!isLocalUser)
				isSecurityAdmin = BusinessObjectFactory.GetIsUserSecurityAdmin(userInfo as DirectoryEntryInfo);
			if (!isSecurityAdmin && this.RestrictAccess)
			{
				isAuthorized = false;

				if (this.IsLoaded)
				{
					foreach (User user in
						UserFactory.GetFactory().GetBusinessObjects(this))
					{
						if (DirectoryEntryInfo.IsUserMemberOf(userInfo, user.ObjectSID))
						{
							isAuthorized = true;
							break;
						}
					}
				}
				else
				{
					// The database may need to be attached just for this check when nobody has the
					// job open. The attach call is made only for snapshots.
					bool detachDatabase = (this.NumberOfUsersInJob == 0) && !DataAccessManager.IsDatabaseAttached(this.Code);

					if (detachDatabase && IsSnapshot)
						DataAccessManager.AttachDatabase(this.Code, true);

					try
					{
						foreach (DataRow row in DataAccessManager.LoadTable(this.Code, "Users", null, null, null, false, "ObjectSID").Rows)
						{
							if (DirectoryEntryInfo.IsUserMemberOf(userInfo, row["ObjectSID"] as string))
							{
								isAuthorized = true;
								break;
							}
						}
					}
					catch (Exception e)
					{
						// The innermost exception carries the database message that is tested
						// below.
						while (e.InnerException != null)
							e = e.InnerException;

						//Old versions of the jobs (8.1 and 8.5 or earlier) will not have the ObjectSID
						//field.  In this case, it's okay-- we'll just check the username.
						if (e.Message.IndexOf("Invalid column name 'ObjectSID'") >= 0)
						{
							// The fallback only applies to the current user, matched by local user
							// name. Any other user stays unauthorized. Any other error is
							// rethrown.
							if (userInfo == DirectoryEntryInfo.GetCurrentUser())
							{
								isAuthorized = DataAccessManager.LoadTable(this.Code, "Users",
									"UserName=" + DataAccessManager.PrepForSql(UserInfo.LocalUserInfo.UserName),
									"UID").Rows.Count > 0;
							}
						}
						else
							throw e;
					}
					finally
					{
						// The database is detached only when the user was refused and nobody has
						// opened the job meanwhile. An authorized check leaves it attached.
						if (detachDatabase && !isAuthorized && this.NumberOfUsersInJob == 0)
							DataAccessManager.DetachDatabase(this.Code);
					}
				}
			}

			return isAuthorized;
		}

		public bool HasAttachments
		{
			get
			{
				// Any exception is logged and reported as no attachments, as are a missing root
				// folder or a missing job folder.
				try
				{
					var rootFolder = BusinessObjectFactory.GetAttachmentsPath();

					if(rootFolder != null && rootFolder.Exists)
					{
						JobAttachmentsFolder jobFolder = rootFolder.GetJobAttachmentsFolder(Code, false);
						return jobFolder.Exists && jobFolder.AttachmentsExist;
					}
				}
				catch (Exception e)
				{
					LogManager.Log(e);
				}

				return false;
			}
		}
		#endregion

		#region Information Columns
		/// <summary>
		/// Code is shown as the readable code except while filter values are being gathered.
		/// IsAutoSaveEnabled displays as false when the forced save interval is 0, which matches
		/// its read-only rule.
		/// </summary>
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			object value = null;

			if (columnName == "Code" && !IsSeekingFilterValue)
			{
				value = this.ReadableCodeRaw;
			}
			else if (columnName.StartsWith("DrarotroExpenseCategory"))
			{
				value = info.GetPropertyFromBusinessObject(this);
			}
			else if (columnName == "IsAutoSaveEnabled" && (AppConfiguration.Instance.ForceSaveIntervalMinutes == 0))
			{
				value = false;
			}
			else
			{
				value = base.GetDisplayColumnValueEx(info, columnName);
				
				// These reverse the stored forms from PreProcessDataColumnEvent: geographic IDs
				// become captions, and schedule tag values become choice names. A tag value that
				// cannot be parsed is shown as stored.
				if (columnName == "Country" || columnName == "State" || columnName == "OptState")
				{
					value = GeographicName.GetCaption(value as string);
				}
				else if (DrarotroScheduleHelper.ScheduleTagColumnNameMap.ContainsKey(columnName) && (value is string))
				{
					DrarotroScheduleHelper.ScheduleTagChoice fieldChoice = DrarotroScheduleHelper.ScheduleTagChoice.CreateFromStoredValue(columnName, value as string);
					
					if (fieldChoice != null)
						value = fieldChoice.Name;
				}
			}

			return value;
		}

		public override DisplayStyle GetDisplayStyle(string columnName)
		{
			DisplayStyle style = base.GetDisplayStyle(columnName);

			if (columnName == "DefaultMaintenanceLaborAssemblyUID" && IsLoaded)
			{
				// The warning style marks a loaded job whose default maintenance labor assembly is
				// unset (Guid.Empty).
				Guid defaultAssemblyUID = Guid.Empty;
				if (defaultAssemblyUID.Equals(DefaultMaintenanceLaborAssemblyUID))
				{
					style |= DisplayStyle.Warning;
				}
			}
			return style;
		}

		public string ReadableCode
		{
			get
			{
				string value = ReadableCodeRaw;
				// A template takes precedence over a snapshot when choosing the display format.
				if (this.IsTemplate)
					return string.Format(UIContent.ReadableTemplateJobCodeFormat, value);
				else if (IsSnapshot)
					return string.Format(UIContent.ReadableSnapshotJobCodeFormat, value);
				return value;
			}
		}
		private string ReadableCodeRaw
		{
			get { return GetReadableCode(this); }
		}

		public static string GetReadableCode(string jobCode)
		{
			// For an unknown code, or a job without a readable code, the raw code is returned
			// unchanged.
			if (jobCode == LibraryJobCode)
				return ReadableLibraryJobCode;
			Job job = JobFactory.GetFactory().GetJob(jobCode);
			return job != null && job.mReadableCode != null ? job.mReadableCode : jobCode;
		}

		public static string GetReadableCode(Job job)
		{
			// Unlike the string overload, this one needs no factory lookup and returns null for a
			// null job.
			if (job == null)
				return null;
			if (job.IsLibraryJob)
				return ReadableLibraryJobCode;
			return job.mReadableCode != null ? job.mReadableCode : job.Code;
		}
		#endregion

		#region Columns
		#region Generic Columns
		[DatabaseColumn("UniqueIdentifier", SqlDbType.UniqueIdentifier, 16, IsUnique = true)]
		public Guid UniqueIdentifier
		{
			get { return GetColumnGuid("UniqueIdentifier"); }
			set { SetColumnValueDirect("UniqueIdentifier", value); }
		}


		[DatabaseColumn("Code", SqlDbType.NVarChar, 200, HumanReadableIndex = 0, IsReadOnly = true,
			IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true)]
		public virtual string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		/// <summary>
		/// Not stored; computed from the count of users who have the job open.
		/// </summary>
		[DatabaseColumn("IsInUse", SqlDbType.Bit, 1, IsDatabaseColumn = false,
			HumanReadableIndex = 1, IsReadOnly = true)]
		public bool IsInUse
		{
			get { return mNumberOfUsersInJob > 0; }
		}

		[DatabaseColumn("IsTempJob", SqlDbType.Bit, 1, IsReadOnly = true)]
		public bool IsTempJob
		{
			get { return GetColumnBool("IsTempJob"); }
			set { SetColumnValueDirect("IsTempJob", value); }
		}

		[DatabaseColumn("IsSnapshot", SqlDbType.Bit, 1, IsReadOnly = true)]
		public bool IsSnapshot
		{
			get { return GetColumnBool("IsSnapshot"); }
			set { SetColumnValueDirect("IsSnapshot", value); }
		}

		public string SnapshotComment
		{
			get; internal set;
		}

		public DateTime SnapshotCreateDate
		{
			get; internal set;
		}

		public Guid SnapshotUID
		{
			get; internal set;
		}

		/// <summary>
		/// This column is not displayed
		/// </summary>
		[DatabaseColumn("IsTemplate", SqlDbType.Bit, 1, IsReadOnly = true, HumanReadableIndex = 99)]
		public bool IsTemplate
		{
			get { return GetColumnBool("IsTemplate"); }
			set { SetColumnValueDirect("IsTemplate", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 300, HumanReadableIndex = 2)]
		public String Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("IsVisible", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsVisible
		{
			// Not stored; temp jobs and the library job are hidden.
			get { return !this.IsTempJob && !this.IsLibraryJob; }
		}

		[DatabaseColumn("Tag1", SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag1
		{
			get { return GetColumnGuid("Tag1"); }
			set { SetColumnValueDirect("Tag1", value); }
		}

		[DatabaseColumn("Tag2", SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag2
		{
			get { return GetColumnGuid("Tag2"); }
			set { SetColumnValueDirect("Tag2", value); }
		}

		[DatabaseColumn("Tag3", SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag3
		{
			get { return GetColumnGuid("Tag3"); }
			set { SetColumnValueDirect("Tag3", value); }
		}

		[DatabaseColumn("StatusUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.JobStatusFactory",
			HumanReadableIndex = 3)]
		public Guid StatusUID
		{
			get { return GetColumnGuid("StatusUID"); }
			set
			{
				// The cached status is cleared so the next GetJobStatus reloads it for the new
				// UID.
				mJobStatus = null;
				SetColumnValueDirect("StatusUID", value);
			}
		}

		public JobStatus GetJobStatus()
		{
			// The cache is refreshed whenever the UID has changed. A deleted status is returned as
			// null and dropped from the cache, so the next call queries again.
			if (this.mJobStatus == null || this.mJobStatus.UID != this.StatusUID)
				this.mJobStatus = JobStatusFactory.GetFactory().GetJobStatus(this.StatusUID);

			if (this.mJobStatus != null && this.mJobStatus.IsDeleted)
				this.mJobStatus = null;

			return this.mJobStatus;
		}

		private static JobStatus CreateJobStatus(string status)
		{
			if (string.IsNullOrEmpty(status))
				return null;

			// Looks up the status by description, or creates it when missing. Off the
			// business-object thread, the call is passed to RequestWork with BidMaster as the
			// target, naming this method and passing the status.
			if (BusinessObjectFactory.IsBusinessObjectThread)
			{
				JobStatus jobStatus = JobStatusFactory.GetFactory().GetJobStatus(status);
				if (jobStatus == null)
					jobStatus = JobStatusFactory.GetFactory().CreateJobStatus(status);
				return jobStatus;
			}
			else // Can only create job statuses on the main thread.
				return (JobStatus)BusinessObjectFactory.RequestWork(
					new Job[] {BidMaster.Instance}, typeof(Job),
					"CreateJobStatus", true, status);
		}

		[DatabaseColumn("Status", SqlDbType.NVarChar, 200, IsDatabaseColumn = false)]
		public string Status
		{
			get
			{
				JobStatus jobStatus = GetJobStatus();
				return jobStatus == null ? null : jobStatus.Description;
			}
			set
			{
				// An empty value clears the status. A known description sets its UID only if it
				// differs. An unknown description is created first, and if creation yields null
				// the UID is cleared.
				if (string.IsNullOrEmpty(value))
				{
					StatusUID = Guid.Empty;
					return;
				}

				JobStatus jobStatus = JobStatusFactory.GetFactory().GetJobStatus(value);

				if (jobStatus != null && jobStatus.UID != StatusUID)
					StatusUID = jobStatus.UID;
				else if (jobStatus == null)
				{
					jobStatus = CreateJobStatus(value);
					StatusUID = jobStatus != null ? jobStatus.UID : Guid.Empty;
				}
			}
		}

		[DatabaseColumn("StatusType", SqlDbType.NVarChar, 50, IsDatabaseColumn = false)]
		public string StatusType
		{
			get
			{
				JobStatus jobStatus = GetJobStatus();
				return jobStatus == null ? null : jobStatus.Type;
			}
		}

		[DatabaseColumn("Type", SqlDbType.NVarChar, 200, HumanReadableIndex = 9)]
		public string Type
		{
			get { return GetColumnString("Type"); }
			set { SetColumnValueDirect("Type", value); }
		}

		#endregion
		#endregion
		#endregion
	}
}
