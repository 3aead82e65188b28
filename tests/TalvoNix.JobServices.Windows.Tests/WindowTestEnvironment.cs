using System;
using System.Collections;
using System.Reflection;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;
using System.Windows.Forms;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.Windows.Tests
{
	/// <summary>
	/// Starts the configuration (no configuration file), the request processor and the BidMaster
	/// factories, and loads the BidMaster job from a stored job state as the standalone proxy hands
	/// it to BusinessObjectManager.HandleJobLoaded (rows of the Jobs and JobStatuses tables), so no
	/// BidMaster database is needed.
	/// </summary>
	internal static class WindowTestEnvironment
	{
		private static readonly object mLock = new object();
		private static Job mBidMaster;

		public static readonly string[] JobCodes = { "Bridge-101", "Road-202" };
		public static readonly string[] StatusDescriptions = { "Tendering", "Won" };

		public static Job BidMasterJob
		{
			get
			{
				lock (mLock)
				{
					if (mBidMaster == null)
						mBidMaster = Start();
					return mBidMaster;
				}
			}
		}

		private static Job Start()
		{
			if (!AppConfiguration.IsInitialized)
			{
				AppConfiguration.SetCommandLineOptions(new[] { "UseConfigFile=false" });
				AppConfiguration.Initialize(LicenseUsage.None, false, "TalvoNix.JobServices.Windows.Tests.log", out bool _);
			}
			// The main window that the start-up hands to GuiThreadInvoker (015 ApplicationInitializer).
			Form mainDialog = new TalvoNix.MainInterface.GUI.frmMainDialog();
			mainDialog.Show(); // the program shows it (Application.Run); its windows are its MDI children
			GuiThreadInvoker.Initialize(mainDialog);
			BusinessObjectRequestProcessor.Initialize(null);
			IBidBuildServerProxy proxy = LocalServerProxy.Create();
			BusinessObjectRequestManager.Initialize(proxy);
			proxy.RegisterConsumers(BusinessObjectRequestProcessor.Instance);
			// DatabaseServer.Initialize hands the proxy to DataAccessManager, which checks the
			// database; with no SQL Server here the check fails and IsNetworkAlive stays false.
			try { DataAccessManager.Initialize(proxy); } catch (Exception) { }
			DeletedObjectFactory.Initialize();
			// The BidMaster factories these windows show, in ApplicationInitializer's order (015).
			JobFactory.Initialize();
			JobNotesFactory.Initialize();
			JobStatusFactory.Initialize();
			ExcelLinkFactory.Initialize();
			UserTagFactory.Initialize();
			AttachmentFactory.Initialize();
			// The program's actions and its windows' ribbons, as its start registers them.
			new TalvoNix.MainInterface.ActionInitializer().Initialize();
			TalvoNix.ServiceProviders.BidBuild.HDServiceProviderLoader.LoadRibbonWithPlugins();

			JobFactory jobFactory = JobFactory.GetFactory();
			object[] masterValues = NewRow(jobFactory, BidMaster.StaticUID);
			masterValues[jobFactory.GetColumnInfo("Code").mColumnIndex] = BidMaster.StaticCode;
			masterValues[jobFactory.GetColumnInfo("AppVersion").mColumnIndex] = AppConfiguration.CurrentVersion;
			ConstructorInfo constructor = typeof(BidMaster).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
				new[] { typeof(Job), typeof(object[]), typeof(JobFactory) }, null);
			Job bidMaster = (Job)constructor.Invoke(new object[] { null, masterValues, jobFactory });
			typeof(BidMaster).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, bidMaster);

			StoredJobState state = new StoredJobState(BidMaster.StaticCode, false, false);
			ArrayList jobs = new ArrayList();
			foreach (string code in JobCodes)
			{
				object[] values = NewRow(jobFactory, Guid.NewGuid());
				values[jobFactory.GetColumnInfo("Code").mColumnIndex] = code;
				values[jobFactory.GetColumnInfo("Description").mColumnIndex] = "Job " + code;
				values[jobFactory.GetColumnInfo("AppVersion").mColumnIndex] = AppConfiguration.CurrentVersion;
				values[jobFactory.GetColumnInfo("IsTempJob").mColumnIndex] = false;
				values[jobFactory.GetColumnInfo("IsTemplate").mColumnIndex] = false;
				jobs.Add(new BusinessObjectDataState(values, BusinessObjectState.Unchanged, null));
			}
			state.SetBusinessObjectValues(jobFactory.TableName, jobs);

			JobStatusFactory statusFactory = JobStatusFactory.GetFactory();
			ArrayList statuses = new ArrayList();
			foreach (string description in StatusDescriptions)
			{
				object[] values = NewRow(statusFactory, Guid.NewGuid());
				values[statusFactory.GetColumnInfo("Description").mColumnIndex] = description;
				values[statusFactory.GetColumnInfo("Type").mColumnIndex] = "Non Applicable";
				statuses.Add(new BusinessObjectDataState(values, BusinessObjectState.Unchanged, null));
			}
			state.SetBusinessObjectValues(statusFactory.TableName, statuses);

			BusinessObjectManager.Instance.HandleJobLoaded(bidMaster, new CompleteJobState(state, null));
			return bidMaster;
		}

		/// <summary>
		/// A stored row as StoredJobStateManager reads it: a column not given holds its default
		/// (the load path puts ColumnInfo.DefaultValue in place of DBNull).
		/// </summary>
		internal static object[] NewRow(BusinessObjectFactory factory, Guid uid)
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
	}
}
