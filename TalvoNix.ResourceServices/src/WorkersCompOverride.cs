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
	/// A workers' compensation override: a rate (percent of the labor base) per geographic area, in the area's RateIndex slot.
	/// </summary>
	[Serializable]
	public class WorkersCompOverride : BusinessObject
	{
		/// <summary>
		/// Default no-arg constructor - used by the factory's Init, which reads the indexer.
		/// </summary>
		protected internal WorkersCompOverride()
		{
			Init();
		}

		protected internal WorkersCompOverride(Job job, string description, WorkersCompOverrideFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal WorkersCompOverride(Job job, object[] columnValues, WorkersCompOverrideFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The WorkersCompOverride with the same Description in the given job.</summary>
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

		[DatabaseColumn("_Rate@", SqlDbType.Float, 8, NumberOfIndices = WorkersCompOverrideFactory.NumberOfRates, HumanReadableIndex = 1, DecimalPrecision = DecimalPrecision.Three)]
		public DoubleIndexer Rate
		{
			get { return mRateIndexer; }
		}

		private DoubleIndexer mRateIndexer;

		protected override void Init()
		{
			mRateIndexer = new DoubleIndexer(this, "_Rate@", WorkersCompOverrideFactory.NumberOfRates, false);
		}

		protected override void SetDefaultValues()
		{
			for (int i = 0; i < WorkersCompOverrideFactory.NumberOfRates; ++i)
			{
				SetColumnValueDirect("_Rate@" + i, 0.0);
			}
			base.SetDefaultValues();
		}

		/// <summary>The rate (a percent) of the geographic area; 0 for an area with no slot.</summary>
		public double GetRate(Guid geographicAreaUID)
		{
			int index = ((WorkersCompOverrideFactory) mFactory).GetGeographicAreaIndex(mJob, geographicAreaUID);
			return (index < 0) ? 0.0 : Rate[index];
		}
	}
}
