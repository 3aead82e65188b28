using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.JobServices.Windows.Tests;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.ResourceServices.Tests
{
	/// <summary>
	/// Starts the configuration (no configuration file), the request processor on its business
	/// object thread, the cost category tree (the rows of BidMaster's CostCategoriesAndDeterminants,
	/// as CostCategoryManager.LoadManager reads them) and the resource factories, and loads a job from
	/// a stored job state (rows of the Resources and ResourceCosts tables) as the server hands it to
	/// BusinessObjectManager.HandleJobLoaded, so no database is needed.
	/// </summary>
	internal static class ResourceTestEnvironment
	{
		private static readonly object mLock = new object();
		private static bool mStarted;

		/// <summary>UID, parent UID, name of the categories (UID order is index order).</summary>
		private static readonly object[][] Categories =
		{
			new object[] { 1, null, "Total" },
			new object[] { 2, 1, "Labor" },
			new object[] { 3, 2, "Labor Base" },
			new object[] { 4, 2, "Labor Taxes" },
			new object[] { 5, 2, "Undefined Labor" },
			new object[] { 6, 1, "Owned Equipment" },
			new object[] { 7, 6, "OE Operation" },
			new object[] { 8, 7, "OE Fuel" },
			new object[] { 9, 6, "OE Ownership" },
			new object[] { 10, 1, "Undefined Total" },
			// The other top-level categories: the cost item columns are laid out for ten of them.
			new object[] { 11, 1, "Rented Equipment" },
			new object[] { 12, 1, "Materials" },
			new object[] { 13, 1, "Supplies" },
			new object[] { 14, 1, "Subcontract" },
			new object[] { 15, 1, "Fees" },
			new object[] { 16, 1, "Allowance" },
			new object[] { 17, 1, "Custom Category1" },
			// The rented equipment's rental and operation (the price breakdown names them).
			new object[] { 18, 11, "RE Rental" },
			new object[] { 19, 11, "RE Operation" },
		};

		public static int Index(string categoryName)
		{
			return CostCategoryManager.GetCostCategoryIndex(categoryName);
		}

		public static void Start()
		{
			lock (mLock)
			{
				if (mStarted)
					return;

				if (!AppConfiguration.IsInitialized)
				{
					AppConfiguration.SetCommandLineOptions(new[] { "UseConfigFile=false" });
					AppConfiguration.Initialize(LicenseUsage.None, false, "TalvoNix.ResourceServices.Tests.log", out bool _);
				}
				Form mainDialog = new TalvoNix.MainInterface.GUI.frmMainDialog();
				mainDialog.Show(); // the program shows it (Application.Run); its windows are its MDI children
				GuiThreadInvoker.Initialize(mainDialog);
				BusinessObjectRequestProcessor.Initialize(null);
				IBidBuildServerProxy proxy = LocalServerProxy.Create();
				BusinessObjectRequestManager.Initialize(proxy);
				proxy.RegisterConsumers(BusinessObjectRequestProcessor.Instance);

				DataTable table = new DataTable("CostCategoriesAndDeterminants");
				table.Columns.Add("UID", typeof(int));
				table.Columns.Add("ParentUID", typeof(int));
				table.Columns.Add("Type", typeof(int));
				table.Columns.Add("Name", typeof(string));
				table.Columns.Add("Caption", typeof(string));
				foreach (object[] category in Categories)
					table.Rows.Add(category[0], category[1] ?? DBNull.Value, 1, category[2], category[2]);
				typeof(CostCategoryManager).GetMethod("Load", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { table });

				// The start-up's factories (015 ApplicationInitializer's order).
				DeletedObjectFactory.Initialize();
				JobFactory.Initialize();
				CostCurveFactory.Initialize();
				CostCurvePointFactory.Initialize();
				CostDriverFactory.Initialize();
				ScheduleLoginFactory.Initialize();
				ActualResourceFactory.Initialize();
				ContactFactory.Initialize();
				TimesheetAddOnFactory.Initialize();
				ResourceFactory.Initialize();
				ResourceCostFactory.Initialize();
				GeographicAreaFactory.Initialize();
				WorkersCompOverrideFactory.Initialize();

				// The BidMaster job, which holds the jobs (JobFactory builds a job's object in it).
				JobFactory jobFactory = JobFactory.GetFactory();
				object[] masterValues = NewRow(jobFactory, BidMaster.StaticUID);
				masterValues[jobFactory.GetColumnInfo("Code").mColumnIndex] = BidMaster.StaticCode;
				masterValues[jobFactory.GetColumnInfo("AppVersion").mColumnIndex] = AppConfiguration.CurrentVersion;
				ConstructorInfo constructor = typeof(BidMaster).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
					new[] { typeof(Job), typeof(object[]), typeof(JobFactory) }, null);
				Job bidMaster = (Job)constructor.Invoke(new object[] { null, masterValues, jobFactory });
				typeof(BidMaster).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, bidMaster);
				BusinessObjectManager.Instance.HandleJobLoaded(bidMaster, null);
				mStarted = true;
			}
		}

		/// <summary>An ordinary job loaded with the given stored rows (table name to rows).</summary>
		public static Job LoadJob(string code, Hashtable rowsByTable)
		{
			Start();
			JobFactory jobFactory = JobFactory.GetFactory();
			object[] jobValues = NewRow(jobFactory, Guid.NewGuid());
			jobValues[jobFactory.GetColumnInfo("Code").mColumnIndex] = code;
			jobValues[jobFactory.GetColumnInfo("AppVersion").mColumnIndex] = AppConfiguration.CurrentVersion;
			ConstructorInfo constructor = typeof(Job).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
				new[] { typeof(Job), typeof(object[]), typeof(JobFactory) }, null);
			Job job = (Job)constructor.Invoke(new object[] { BidMaster.Instance, jobValues, jobFactory });

			StoredJobState state = new StoredJobState(code, false, false);
			foreach (DictionaryEntry entry in rowsByTable)
			{
				ArrayList dataStates = new ArrayList();
				foreach (object[] values in (IEnumerable)entry.Value)
					dataStates.Add(new BusinessObjectDataState(values, BusinessObjectState.Unchanged, null));
				state.SetBusinessObjectValues((string)entry.Key, dataStates);
			}
			BusinessObjectManager.Instance.HandleJobLoaded(job, new CompleteJobState(state, null));
			return job;
		}

		/// <summary>
		/// A stored row as StoredJobStateManager reads it: a column not given holds its default (the
		/// load path puts ColumnInfo.DefaultValue in place of DBNull).
		/// </summary>
		public static object[] NewRow(BusinessObjectFactory factory, Guid uid)
		{
			object[] values = new object[factory.mColumnValueIndices.Count];
			foreach (ColumnInfo info in factory.ColumnInfos)
				if (info.mColumnIndex >= 0 && info.mColumnIndex < values.Length)
					values[info.mColumnIndex] = info.DefaultValue;
			values[factory.GetColumnInfo("UID").mColumnIndex] = uid;
			if (factory is JobFactory)
				values[factory.GetColumnInfo("UniqueIdentifier").mColumnIndex] = Guid.NewGuid();
			return values;
		}

		public static void Set(BusinessObjectFactory factory, object[] values, string columnName, object value)
		{
			values[factory.GetColumnInfo(columnName).mColumnIndex] = value;
		}

		/// <summary>A stored row with the given column values.</summary>
		public static object[] Row(BusinessObjectFactory factory, Guid uid, params object[] nameAndValue)
		{
			object[] values = NewRow(factory, uid);
			for (int i = 0; i < nameAndValue.Length; i += 2)
				Set(factory, values, (string)nameAndValue[i], nameAndValue[i + 1]);
			return values;
		}

		/// <summary>A stored Resources row.</summary>
		public static object[] ResourceRow(Guid uid, string code, int resourceType, int numberOfScales)
		{
			ResourceFactory factory = ResourceFactory.GetFactory();
			object[] values = NewRow(factory, uid);
			Set(factory, values, "Code", code);
			Set(factory, values, "ResourceType", resourceType);
			Set(factory, values, "NumberOfScales", numberOfScales);
			return values;
		}

		/// <summary>A stored ResourceCosts row: the unit costs (stored summarized) by category name.</summary>
		public static object[] CostRow(Guid resourceUID, int scale, params object[] nameAndCost)
		{
			ResourceCostFactory factory = ResourceCostFactory.GetFactory();
			object[] values = NewRow(factory, Guid.NewGuid());
			Set(factory, values, "ResourceUID", resourceUID);
			Set(factory, values, "WageScale", scale);
			for (int i = 0; i < CostCategoryManager.NumberOfCategories; i++)
				Set(factory, values, "_UnitCost@" + i, 0.0);
			for (int i = 0; i < nameAndCost.Length; i += 2)
				Set(factory, values, "_UnitCost@" + Index((string)nameAndCost[i]), Convert.ToDouble(nameAndCost[i + 1]));
			return values;
		}
	}
}
