/*
 * Models a weather tag for timesheets as a single Description column. That column holds up to 50
 * characters and is declared required and unique. Description is written straight to its column,
 * serves as the display text, and matches the tag to its copy in another job.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A weather tag a timesheet is marked with (sunny, rain, ...).
	/// </summary>
	[Serializable]
	public class Weather : BusinessObject
	{
		protected internal Weather()
		{
		}

		protected internal Weather(Job job, string description, WeatherTagFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal Weather(Job job, object[] columnValues, WeatherTagFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The Weather with the same Description in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// Deleted tags return null. Otherwise the target job is searched by Description, so a
			// tag "Rain" maps to the tag "Rain" there.
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "Description", Description);
		}

		public override string ToString()
		{
			// A missing Description shows as an empty string.
			return Description ?? string.Empty;
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}
	}
}
