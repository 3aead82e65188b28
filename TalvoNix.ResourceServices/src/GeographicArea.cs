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
	/// A geographic area (a state, a county, ...); its RateIndex is the slot of its rate in every workers' comp override.
	/// </summary>
	[Serializable]
	public class GeographicArea : BusinessObject
	{
		protected internal GeographicArea()
		{
		}

		protected internal GeographicArea(Job job, string description, GeographicAreaFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal GeographicArea(Job job, object[] columnValues, GeographicAreaFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The GeographicArea with the same Description in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "Description", Description);
		}

		public override string ToString()
		{
			return Description ?? string.Empty;
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("RateIndex", SqlDbType.Int, 4, HumanReadableIndex = 1)]
		public int RateIndex
		{
			get { return GetColumnInt("RateIndex"); }
			set { SetColumnValueDirect("RateIndex", value); }
		}
	}
}
