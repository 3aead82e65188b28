/*
 * Represents one forecast method, identified by a Description that is expected to be one of the
 * fixed constant names; Init turns that description into the Is* flags with a case-insensitive
 * comparison. Three stored bit columns say whether the method is allowed at all, above progress
 * and above costs. These combine with the job's IsForecastMethodRestrictionAllowed to give two
 * computed, non-database columns. Setters raise update notifications for the computed columns
 * because their values change with the stored flags. GetIsMethodAllowed picks which flags apply to
 * a given position, and IsColumnReadOnly locks the description and the flags of the None and
 * Subordinates methods.
 */
using System;
using System.Data;
using TalvoNix.DataAccess;
using System.Windows.Forms;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using System.ComponentModel;

namespace TalvoNix.JobServices
{
	public class ForecastMethod : BusinessObject
	{

		#region constants

		/// <summary>
		/// These strings are the stored Description values; Init compares against them, and the
		/// factory uses them both as localization keys and as the rows it guarantees during
		/// upgrade.
		/// </summary>
		public const string Planned = "Planned Production";
		public const string Average = "Avg As-Built Production";
		public const string MostRecent = "Latest As-Built Production";
		public const string Plug = "Plug (Fixed)";
		public const string Detailed = "Detailed";
		public const string CurrentBudget = "Current Budget";
		public const string Subordinates = "Subordinates";
		public const string None = "None";

		#endregion

		#region properties

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50,
			HumanReadableIndex=0, IsDisplayField=true, IsUnique=true, IsUniqueDescriptor = true, IsLocalized = true)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		/// <summary>
		/// A flag indicating if a forecast method is allowed at all for a project.
		/// </summary>
		/// <remarks>By default, the value of this column is true so that all methods are automatically allowed by default.</remarks>
		[DatabaseColumn("IsMethodAllowed", SqlDbType.Bit, 1,
			HumanReadableIndex=2, IsDisplayedInLookUpEdit=false)]
		public bool IsMethodAllowed
		{
			get { return GetColumnBool("IsMethodAllowed"); }
			set
			{
				// SetColumnValueDirect returns true only when the value is set, and only then are
				// the four dependent columns re-announced, since both computed columns and the
				// user-flag read-only state depend on IsMethodAllowed.
				if (SetColumnValueDirect("IsMethodAllowed", value))
					RefreshAll();
			}
		}

		/// <remarks>By default, the value of this column is true so that all methods are automatically allowed by default.</remarks>
		[DatabaseColumn("IsMethodAllowedAboveProgressByUser", SqlDbType.Bit, 1,
			HumanReadableIndex=3, DisplayColumnName="IsMethodAllowedAboveProgress", IsDisplayedInLookUpEdit=false)]
		public bool IsMethodAllowedAboveProgressByUser
		{
			get { return GetColumnBool("IsMethodAllowedAboveProgressByUser"); }
			set
			{
				// The computed column is notified explicitly because, not being a database column,
				// it raises no change of its own.
				if (SetColumnValueDirect("IsMethodAllowedAboveProgressByUser", value))
					OnBusinessObjectUpdated("IsMethodAllowedAboveProgress", IsMethodAllowedAboveProgress);
			}
		}

		[DatabaseColumn("IsMethodAllowedAboveProgress", SqlDbType.Bit, 1, IsDatabaseColumn=false)]
		public bool IsMethodAllowedAboveProgress
		{
			// Example: with IsMethodAllowed true and restriction off on the job, this is true
			// whatever the user flag says; with restriction on and the user flag false, it is
			// false.
			get { return IsMethodAllowed && (!mJob.IsForecastMethodRestrictionAllowed || IsMethodAllowedAboveProgressByUser); }
		}

		/// <remarks>By default, the value of this column is true so that all methods are automatically allowed by default.</remarks>
		[DatabaseColumn("IsMethodAllowedAboveCostsByUser", SqlDbType.Bit, 1,
			HumanReadableIndex=4, DisplayColumnName="IsMethodAllowedAboveCosts", IsDisplayedInLookUpEdit=false)]
		public bool IsMethodAllowedAboveCostsByUser
		{
			get { return GetColumnBool("IsMethodAllowedAboveCostsByUser"); }
			set
			{
				if (SetColumnValueDirect("IsMethodAllowedAboveCostsByUser", value))
					OnBusinessObjectUpdated("IsMethodAllowedAboveCosts", IsMethodAllowedAboveCosts);
			}
		}

		[DatabaseColumn("IsMethodAllowedAboveCosts", SqlDbType.Bit, 1, IsDatabaseColumn=false)]
		public bool IsMethodAllowedAboveCosts
		{
			get { return IsMethodAllowed && (!mJob.IsForecastMethodRestrictionAllowed || IsMethodAllowedAboveCostsByUser); }
		}

		/// <summary>
		/// These flags are assigned only in Init, from Description, and are not persisted.
		/// </summary>
		public bool IsPlanned { get; private set; }

		public bool IsAverage { get; private set; }

		public bool IsMostRecent { get; private set; }

		public bool IsPlug { get; private set; }

		public bool IsDetailed { get; private set; }

		public bool IsCurrentBudget { get; private set; }

		public bool IsSubordinates { get; private set; }

		public bool IsNone { get; private set; }

		#endregion

		#region constructors

		protected internal ForecastMethod()
		{
		}

		protected internal ForecastMethod(Job job, string description, ForecastMethodFactory factory) : base(job, factory)
		{
			Description = description;
		}

		protected internal ForecastMethod(Job job, object[] columnValues, ForecastMethodFactory factory) : base(job, columnValues, factory)
		{
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// The counterpart in another job is found by Description, so the match relies on
			// descriptions being unique.
			return ForecastMethodFactory.GetFactory().GetForecastMethod(job, Description);
		}

		protected override void Init()
		{
			// Example: a description of "planned production" still sets IsPlanned because case is
			// ignored; an empty description leaves every flag false.
			IsPlanned = Planned.Equals(Description, StringComparison.InvariantCultureIgnoreCase);
			IsAverage = Average.Equals(Description, StringComparison.InvariantCultureIgnoreCase);
			IsMostRecent = MostRecent.Equals(Description, StringComparison.InvariantCultureIgnoreCase);
			IsPlug = Plug.Equals(Description, StringComparison.InvariantCultureIgnoreCase);
			IsDetailed = Detailed.Equals(Description, StringComparison.InvariantCultureIgnoreCase);
			IsCurrentBudget = CurrentBudget.Equals(Description, StringComparison.InvariantCultureIgnoreCase);
			IsSubordinates = Subordinates.Equals(Description, StringComparison.InvariantCultureIgnoreCase);
			IsNone = None.Equals(Description, StringComparison.InvariantCultureIgnoreCase);
		}

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			// New methods start allowed in all three positions, matching the defaults UpgradeData
			// writes into rows it adds.
			IsMethodAllowed = true;
			IsMethodAllowedAboveProgressByUser = true;
			IsMethodAllowedAboveCostsByUser = true;
		}

		#endregion

		#region methods

		public override string ToString()
		{
			// The stored description is translated through the localized pairs registered in
			// ForecastMethodFactory.Initialize.
			return mFactory.MapLocalizedValue("Description", this.Description, false);
		}

		/// <summary>
		/// Called when a flag or the job's restriction setting changes, so that grids re-read both
		/// the user flags, whose read-only state may have changed, and the computed columns.
		/// </summary>
		internal void RefreshAll()
		{
			OnBusinessObjectUpdated("IsMethodAllowedAboveProgressByUser", IsMethodAllowedAboveProgressByUser);
			OnBusinessObjectUpdated("IsMethodAllowedAboveCostsByUser", IsMethodAllowedAboveCostsByUser);
			OnBusinessObjectUpdated("IsMethodAllowedAboveProgress", IsMethodAllowedAboveProgress);
			OnBusinessObjectUpdated("IsMethodAllowedAboveCosts", IsMethodAllowedAboveCosts);
		}

		public bool GetIsMethodAllowed(bool isAboveProgress, bool isAboveCosts)
		{
			// Example: isAboveProgress true and isAboveCosts false gives
			// IsMethodAllowedAboveProgress; both false falls back to IsMethodAllowed alone.
			if (!isAboveCosts && !isAboveProgress)
			{
				return IsMethodAllowed;
			}
			else
			{
				return (!isAboveProgress || IsMethodAllowedAboveProgress) && (!isAboveCosts || IsMethodAllowedAboveCosts);
			}
		}

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			bool retVal = false;
			if (columnName == "Description")
			{
				retVal = true;
			}
			else if (columnName == "IsMethodAllowedAboveProgressByUser")
			{
				// The per-position user flags cannot be edited for None or Subordinates, when the
				// method is disallowed, or when the job has restriction turned off and they would
				// have no effect.
				retVal = IsNone || IsSubordinates || !IsMethodAllowed || !mJob.IsForecastMethodRestrictionAllowed;
			}
			else if (columnName == "IsMethodAllowedAboveCostsByUser")
			{
				retVal = IsNone || IsSubordinates || !IsMethodAllowed || !mJob.IsForecastMethodRestrictionAllowed;
			}
			else if (columnName == "IsMethodAllowed")
			{
				// None and Subordinates can never be switched off by the user.
				retVal = IsNone || IsSubordinates;
			}

			// The base rule is consulted only when no rule above locked the column, so these rules
			// can add read-only states but never remove one the base sets.
			if (!retVal)
			{
				retVal = base.IsColumnReadOnly(columnName, inputSource);
			}
			return retVal;
		}

		#endregion
	}
}
