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
	/// A wage zone: the area whose wage rates a labor resource is paid at.
	/// </summary>
	[Serializable]
	public class WageZone : BusinessObject
	{
		protected internal WageZone()
		{
		}

		protected internal WageZone(Job job, string description, WageZoneFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal WageZone(Job job, object[] columnValues, WageZoneFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The WageZone with the same Description in the given job.</summary>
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
	}
}
