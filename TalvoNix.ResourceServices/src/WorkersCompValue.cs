/*
 * Maps one row that pairs a workers' compensation override with a geographic area and a single
 * rate; each property declares its column through a DatabaseColumn attribute and reads or writes
 * that column's value by name on the base BusinessObject.
 */
using System;
using System.Data;
using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// One workers' compensation rate of an override for one geographic area (table
	/// WorkersCompValues, the columns the 028 upgrade fills: UID, WorkersCompOverrideUID,
	/// GeographicAreaUID, Rate). Written for 015's start-up.
	/// </summary>
	[Serializable]
	public class WorkersCompValue : BusinessObject
	{
		protected internal WorkersCompValue()
		{
		}

		protected internal WorkersCompValue(Job job, WorkersCompValueFactory factory) : base(job, factory)
		{
		}

		protected internal WorkersCompValue(Job job, object[] columnValues, WorkersCompValueFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// The attribute marks the override as this row's owner and main relation, linking it to a
		/// row of the override factory.
		/// </summary>
		[DatabaseColumn("WorkersCompOverrideUID", SqlDbType.UniqueIdentifier, 16, FactoryName = WorkersCompOverrideFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid WorkersCompOverrideUID
		{
			get { return GetColumnGuid("WorkersCompOverrideUID"); }
			set { SetColumnValueDirect("WorkersCompOverrideUID", value); }
		}

		/// <summary>
		/// Links to a geographic area row; among the readable columns the area comes first (index
		/// 0) and the rate second (index 1).
		/// </summary>
		[DatabaseColumn("GeographicAreaUID", SqlDbType.UniqueIdentifier, 16, FactoryName = GeographicAreaFactory.ASSEMBLY_AND_CLASS_NAME, HumanReadableIndex = 0)]
		public Guid GeographicAreaUID
		{
			get { return GetColumnGuid("GeographicAreaUID"); }
			set { SetColumnValueDirect("GeographicAreaUID", value); }
		}

		/// <summary>
		/// One row holds one area's rate, unlike WorkersCompOverride, which keeps the rates of all
		/// areas in its indexed _Rate@ columns.
		/// </summary>
		[DatabaseColumn("Rate", SqlDbType.Float, 8, HumanReadableIndex = 1)]
		public double Rate
		{
			get { return GetColumnDouble("Rate"); }
			set { SetColumnValueDirect("Rate", value); }
		}
	}
}
