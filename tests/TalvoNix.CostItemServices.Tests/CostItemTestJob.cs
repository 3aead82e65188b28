using System;
using System.Collections;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.ResourceServices;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The stored rows of a job with cost items: its base alternate, Detail cost source, Fixed
	/// quantity driver, Linear cost curve and Job Overhead segment, which every cost item points at.
	/// Every job also holds a Roll Up driver, Direct Cost and Business Overhead segments and a target price.
	/// </summary>
	internal class CostItemTestJob
	{
		private readonly Guid mAlternate = Guid.NewGuid(), mDetail = Guid.NewGuid(), mFixedDriver = Guid.NewGuid(), mLinear = Guid.NewGuid(), mOverhead = Guid.NewGuid(), mDirect = Guid.NewGuid();

		private static bool mManagerInitialized;

		public CostItemTestJob()
		{
			// The start-up's factories; the business object manager hands a ready job to each of
			// them (its handler of JobFactory.JobReady, which its Initialize subscribes).
			CostItemWindowTests.LoadCostItemJob();
			lock (typeof(CostItemTestJob))
			{
				if (!mManagerInitialized)
					JobFactory.GetFactory().JobReady += (JobEventHandler)Delegate.CreateDelegate(typeof(JobEventHandler), BusinessObjectManager.Instance, "HandleJobReady");
				mManagerInitialized = true;
			}
			Rows = new Hashtable
			{
				{ "Alternates", new[] { Row(AlternateFactory.GetFactory(), mAlternate, "Code", Alternate.BaseCode) } },
				{ "CostSources", new[] { Row(CostSourceFactory.GetFactory(), mDetail, "Description", CostSource.Detail) } },
				{ "QuantityDrivers", new[] { Row(QuantityDriverFactory.GetFactory(), mFixedDriver, "Description", "Fixed"),
					Row(QuantityDriverFactory.GetFactory(), Guid.NewGuid(), "Description", "Roll Up") } },
				{ "CostCurves", new[] { Row(CostCurveFactory.GetFactory(), mLinear, "Description", CostCurveFactory.LinearDescription) } },
				{ "CostSegments", new[] { Row(CostSegmentFactory.GetFactory(), mOverhead, "Description", CostSegmentFactory.JobOverheadDescription),
					Row(CostSegmentFactory.GetFactory(), mDirect, "Description", CostSegmentFactory.DirectCostDescription),
					Row(CostSegmentFactory.GetFactory(), Guid.NewGuid(), "Description", CostSegmentFactory.BusinessOverheadDescription) } },
				{ "PBSItems", new[] { Row(PBSItemFactory.GetFactory(), Guid.NewGuid(), "PredefinedID", (int)PBSItemFactory.PredefinedID.TargetPrice) } },
			};
		}

		/// <summary>Table name to stored rows.</summary>
		public Hashtable Rows { get; }

		/// <summary>The Direct Cost segment's UID.</summary>
		public Guid DirectCostSegment => mDirect;

		/// <summary>Adds a notes row for each given cost item.</summary>
		public void AddNotes(params Guid[] costItems)
		{
			Rows["CostItemNotes"] = ((object[][])Rows["CostItemNotes"] ?? new object[0][])
				.Concat(costItems.Select(x => Row(CostItemNotesFactory.GetFactory(), Guid.NewGuid(), "ParentUID", x))).ToArray();
		}

		public object[] CostItem(Guid uid, params object[] nameAndValue)
		{
			object[] values = Row(CostItemFactory.GetFactory(), uid, "AlternateUID", mAlternate, "CostSourceUID", mDetail, "QuantityDriverUID", mFixedDriver,
				"DefaultCostCurveUID", mLinear, "CostSegmentUID", mOverhead, "IsCBSItem", true);
			for (int i = 0; i < nameAndValue.Length; i += 2)
				Set(CostItemFactory.GetFactory(), values, (string)nameAndValue[i], nameAndValue[i + 1]);
			return values;
		}


		/// <summary>
		/// The job loaded on the business object thread, as the program loads it; made ready (its
		/// display and default currency taken) when asked, as the program opens it (JobFactory's
		/// request for OnJobReady).
		/// </summary>
		public Job Load(string code, bool ready = false)
		{
			Job job = (Job)BusinessObjectRequestManager.RequestLocalWork(null, typeof(CostItemTestJob), false, nameof(LoadWork), null, code, Rows);
			if (ready)
				BusinessObjectRequestManager.RequestLocalWork(null, JobFactory.GetFactory(), true, "OnJobReady", null, job, typeof(CurrencyInfo), typeof(CurrencyInfo));
			return job;
		}

		public static Job LoadWork(string code, Hashtable rows)
		{
			return LoadJob(code, rows);
		}
	}
}
