using System;
using System.Collections;
using System.Collections.Generic;
using TalvoNix.JobServices;
using TalvoNix.JobServices.Windows.Tests;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.DataFoundationServices.Tests
{
	/// <summary>
	/// Loads one job (one of those the BidMaster of the window tests lists) from a stored job state
	/// holding rows of this namespace's tables, as the standalone proxy hands a job to
	/// BusinessObjectManager.HandleJobLoaded, so no job database is needed. The job holds:
	/// units (meter and linear feet of type Length, each and box of type Unit); accounts 100 >
	/// 100-20 > 100-20-5 and 200, and 300 (m, secondary each) > 300.1 (LF, secondary box) and 300.2 (each);
	/// quantity roll-ups RU-M (m) > RU-LF (LF); the WBSes "Phase" and "Area", whose detail 1 >
	/// 1.1 has one cost item assigned; the price categories "Materials" (material and a category
	/// no longer in the tree) and "Labor and equipment".
	/// </summary>
	internal static class FoundationJobEnvironment
	{
		/// <summary>
		/// The tests share one collection: the main window that GuiThreadInvoker is given belongs to
		/// the thread that loads the job, and the dialogs are shown on that thread.
		/// </summary>
		public const string CollectionName = "Loaded job";

		public static readonly Guid Meter = Guid.NewGuid(), LinearFeet = Guid.NewGuid(), Each = Guid.NewGuid(), Box = Guid.NewGuid();
		public static readonly Guid Site = Guid.NewGuid(), Earthwork = Guid.NewGuid(), Excavation = Guid.NewGuid(), Paving = Guid.NewGuid();
		public static readonly Guid Fencing = Guid.NewGuid(), FencingInFeet = Guid.NewGuid(), FencingInEach = Guid.NewGuid();
		public static readonly Guid RollUpMeters = Guid.NewGuid(), RollUpFeet = Guid.NewGuid();
		public static readonly Guid PhaseWbs = Guid.NewGuid(), AreaWbs = Guid.NewGuid(), Phase1 = Guid.NewGuid(), Phase11 = Guid.NewGuid();
		public static readonly Guid CostItem = Guid.NewGuid(), Assignment = Guid.NewGuid();
		public static readonly Guid LaborAndEquipment = Guid.NewGuid(), Materials = Guid.NewGuid();

		private static readonly Lazy<Job> mJob = new Lazy<Job>(Load);

		public static Job LoadedJob
		{
			get { return mJob.Value; }
		}

		private static Job Load()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;
			// The start-up's factories this job needs (015 ApplicationInitializer's order).
			MeasurementTypeFactory.Initialize();
			MeasurementSystemFactory.Initialize();
			SecondaryUnitFactory.Initialize();
			UnitOfMeasureFactory.Initialize();
			QuantityRollUpFactory.Initialize();
			AccountFactory.Initialize();
			WbsFactory.Initialize();
			WbsDetailFactory.Initialize();
			WbsDetailAssignmentFactory.Initialize();
			PriceCategoryFactory.Initialize();
			PriceCategoryAssignmentFactory.Initialize();

			Guid length = Guid.NewGuid(), unit = Guid.NewGuid();
			MeasurementTypeFactory types = MeasurementTypeFactory.GetFactory();
			UnitOfMeasureFactory units = UnitOfMeasureFactory.GetFactory();
			AccountFactory accounts = AccountFactory.GetFactory();
			QuantityRollUpFactory rollUps = QuantityRollUpFactory.GetFactory();
			WbsDetailFactory details = WbsDetailFactory.GetFactory();

			Job job = JobFactory.GetFactory().GetJob(WindowTestEnvironment.JobCodes[0]);
			StoredJobState state = new StoredJobState(job.Code, false, false);
			Add(state, types, Row(length, "Name", MeasurementType.Length, "BaseName", MeasurementType.Length),
				Row(unit, "Name", MeasurementType.Unit, "BaseName", MeasurementType.Unit));
			Add(state, units, Row(Meter, "Name", "Meter", "MeasurementTypeUID", length, "Factor", 1d),
				Row(LinearFeet, "Name", "Linear Feet", "MeasurementTypeUID", length, "Factor", 0.3048),
				Row(Each, "Name", "Each", "MeasurementTypeUID", unit, "Factor", 1d),
				Row(Box, "Name", "Box", "MeasurementTypeUID", unit, "Factor", 1d));
			Add(state, accounts, Row(Site, "Code", "100", "Description", "Site work"),
				Row(Earthwork, "Code", "100-20", "ParentUID", Site),
				Row(Excavation, "Code", "100-20-5", "ParentUID", Earthwork),
				Row(Paving, "Code", "200"),
				Row(Fencing, "Code", "300", "UnitOfMeasureUID", Meter, "SecondaryUnitOfMeasureUID", Each),
				Row(FencingInFeet, "Code", "300.1", "ParentUID", Fencing, "UnitOfMeasureUID", LinearFeet, "SecondaryUnitOfMeasureUID", Box),
				Row(FencingInEach, "Code", "300.2", "ParentUID", Fencing, "UnitOfMeasureUID", Each));
			Add(state, rollUps, Row(RollUpMeters, "Code", "RU-M", "UnitOfMeasureUID", Meter),
				Row(RollUpFeet, "Code", "RU-LF", "UnitOfMeasureUID", LinearFeet, "ParentUID", RollUpMeters));
			Add(state, WbsFactory.GetFactory(), Row(PhaseWbs, "Code", "Phase", "HierarchySeparator", "."), Row(AreaWbs, "Code", "Area"));
			Add(state, details, Row(Phase1, "WbsUID", PhaseWbs, "Code", "1", "QuantityRollUpUID", RollUpMeters, "UnitOfMeasureUID", LinearFeet),
				Row(Phase11, "WbsUID", PhaseWbs, "Code", "1.1", "ParentUID", Phase1, "QuantityRollUpUID", RollUpMeters, "UnitOfMeasureUID", Each));
			Add(state, WbsDetailAssignmentFactory.GetFactory(), Row(Assignment, "WbsUID", PhaseWbs, "CostItemUID", CostItem, "WbsDetailUID", Phase11));

			Add(state, PriceCategoryFactory.GetFactory(), Row(LaborAndEquipment, "Description", "Labor and equipment", "DisplayOrder", 1),
				Row(Materials, "Description", "Materials", "DisplayOrder", 0));
			Add(state, PriceCategoryAssignmentFactory.GetFactory(), Row(Guid.NewGuid(), "PriceCategoryUID", LaborAndEquipment, "CostCategoryName", "Labor"),
				Row(Guid.NewGuid(), "PriceCategoryUID", LaborAndEquipment, "CostCategoryName", "Equipment"),
				Row(Guid.NewGuid(), "PriceCategoryUID", Materials, "CostCategoryName", "Material"),
				Row(Guid.NewGuid(), "PriceCategoryUID", Materials, "CostCategoryName", "Removed category"));

			BusinessObjectManager.Instance.HandleJobLoaded(job, new CompleteJobState(state, null));
			return job;
		}

		/// <summary>Stored rows as StoredJobStateManager reads them: a column not given holds its default.</summary>
		private static void Add(StoredJobState state, BusinessObjectFactory factory, params Dictionary<string, object>[] rows)
		{
			ArrayList table = new ArrayList();
			foreach (Dictionary<string, object> row in rows)
			{
				object[] values = new object[factory.mColumnValueIndices.Count];
				foreach (ColumnInfo info in factory.ColumnInfos)
					if (info.mColumnIndex >= 0 && info.mColumnIndex < values.Length)
						values[info.mColumnIndex] = info.DefaultValue;
				foreach (KeyValuePair<string, object> value in row)
					values[factory.GetColumnInfo(value.Key).mColumnIndex] = value.Value;
				table.Add(new BusinessObjectDataState(values, BusinessObjectState.Unchanged, null));
			}
			state.SetBusinessObjectValues(factory.TableName, table);
		}

		private static Dictionary<string, object> Row(Guid uid, params object[] namesAndValues)
		{
			Dictionary<string, object> values = new Dictionary<string, object> { { "UID", uid } };
			for (int i = 0; i < namesAndValues.Length; i += 2)
				values[(string)namesAndValues[i]] = namesAndValues[i + 1];
			return values;
		}
	}
}
