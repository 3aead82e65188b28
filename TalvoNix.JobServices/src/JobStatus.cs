/*
 * Defines a job status record kept as a business object, with a unique required description, a
 * required type limited to predefined localized values, and an optional old description. New
 * statuses belong to the bid master, and a missing type defaults to the not-applicable value.
 */
using System;
using System.Data;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	[Serializable]
	public class JobStatus : BusinessObject
	{
		/// <summary>
		/// These are the three predefined values for Type; StatusTypeNone is also the value filled
		/// in when Type is required but empty.
		/// </summary>
		public const string StatusTypeWon = "Awarded";
		public const string StatusTypeLost = "Not Awarded";
		public const string StatusTypeNone = "Non Applicable";

		internal JobStatus()
		{
		}

		/// <summary>
		/// Creates a new status owned by the bid master instance and sets both columns directly
		/// through the base class.
		/// </summary>
		internal JobStatus(string description, string type, JobStatusFactory factory) : 
			base(BidMaster.Instance, factory)
		{
			this.Description = description;
			this.Type = type;
		}

		/// <summary>
		/// Builds a status from column values already read for the given job.
		/// </summary>
		internal JobStatus(Job job, object[] columnValues, JobStatusFactory factory) : 
			base(job, columnValues, factory)
		{
		}

		#region Abstract Implementation

		/// <summary>
		/// Always returns null, so statuses never produce a like instance.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return null;
		}

		public override Type GetRecordDialogType()
		{
			return typeof(GUI.JobStatusRecordDialog);
		}

		#endregion

		#region Overrides

		protected override void PopulateRequiredField(string columnName)
		{
			// Type gets StatusTypeNone, while every other required column falls back to the base
			// behavior.
			if (columnName == "Type")
			{
				this.SetColumnValueDirect("Type", JobStatus.StatusTypeNone);
			}
			else
			{
				base.PopulateRequiredField (columnName);
			}
		}

		#endregion

		#region Properties

		[DatabaseColumn("Description", SqlDbType.NVarChar, 200, HumanReadableIndex = 0, Fixed = FixedColumn.Left, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true, IsNullAllowed = false)]
		public string Description
		{
			get { return this.GetColumnString("Description"); }
			set { this.SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("Type", SqlDbType.NVarChar, 50, HumanReadableIndex = 1, UsePredefinedValues = true, IsLocalized = true, IsLimitedToPredefinedValues = true, IsNullAllowed = false)]
		public string Type
		{
			get { return this.GetColumnString("Type"); }
			set { this.SetColumnValueDirect("Type", value); }
		}

		[DatabaseColumn("OldDescription", SqlDbType.NVarChar, 50)]
		public string OldDescription
		{
			get { return this.GetColumnString("OldDescription"); }
			set { this.SetColumnValueDirect("OldDescription", value); }
		}

		#endregion
	}
}
