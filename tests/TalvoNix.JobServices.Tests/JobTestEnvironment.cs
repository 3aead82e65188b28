using System;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices.Windows.Tests;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.Tests
{
	/// <summary>
	/// Starts the configuration (no configuration file), the business object request processor and
	/// the job factory, and builds job
	/// objects from column values as the load path does (the BidMaster job, which the factory
	/// keeps out of its instance tables, so no job database is needed).
	/// </summary>
	internal static class JobTestEnvironment
	{
		private static readonly object mLock = new object();
		private static bool mStarted;

		public static JobFactory Start()
		{
			lock (mLock)
			{
				if (!mStarted)
				{
					if (!AppConfiguration.IsInitialized)
					{
						AppConfiguration.SetCommandLineOptions(new[] { "UseConfigFile=false" });
						AppConfiguration.Initialize(LicenseUsage.None, false, "TalvoNix.JobServices.Tests.log", out bool _);
					}
					BusinessObjectRequestProcessor.Initialize(null);
					DeletedObjectFactory.Initialize();
					JobFactory.Initialize();
					mStarted = true;
				}
				return JobFactory.GetFactory();
			}
		}

		/// <summary>
		/// For the paths that send work requests or open windows: also hands GuiThreadInvoker the
		/// main window, as the start-up does, and joins the request manager to a request bus whose
		/// requests go to the local request processor (the window tests' LocalServerProxy).
		/// </summary>
		public static void StartRequests()
		{
			lock (mLock)
			{
				Start();
				if (BusinessObjectRequestManager.ServerProxy == null)
				{
					Form mainDialog = new TalvoNix.MainInterface.GUI.frmMainDialog();
					mainDialog.Show(); // the program shows it (Application.Run); its windows are its MDI children
					GuiThreadInvoker.Initialize(mainDialog);
					IBidBuildServerProxy proxy = LocalServerProxy.Create();
					BusinessObjectRequestManager.Initialize(proxy);
					proxy.RegisterConsumers(BusinessObjectRequestProcessor.Instance);
				}
			}
		}

		/// <summary>The BidMaster job, loaded as BidMaster.Initialize leaves it (without a database).</summary>
		public static Job BidMasterJob
		{
			get
			{
				lock (mLock)
				{
					if (BidMaster.Instance == null)
					{
						Job bidMaster = CreateLoadedJob(AppConfiguration.CurrentVersion);
						typeof(BidMaster).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, bidMaster);
					}
					return BidMaster.Instance;
				}
			}
		}

		/// <summary>A loaded (unchanged) BidMaster job stored at the given application version.</summary>
		public static Job CreateLoadedJob(string appVersion)
		{
			JobFactory factory = Start();
			// As the load (StoredJobStateManager) leaves a row: stored columns hold their default, the others null.
			object[] values = new object[factory.GetNumberOfColumns()];
			foreach (ColumnInfo info in factory.DatabaseCommandColumnInfos)
				values[info.mColumnIndex] = info.DefaultValue;
			values[factory.GetColumnInfo("UID").mColumnIndex] = BidMaster.StaticUID;
			values[factory.GetColumnInfo("Code").mColumnIndex] = BidMaster.StaticCode;
			values[factory.GetColumnInfo("AppVersion").mColumnIndex] = appVersion;

			ConstructorInfo constructor = typeof(BidMaster).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
				new[] { typeof(Job), typeof(object[]), typeof(JobFactory) }, null);
			return (Job)constructor.Invoke(new object[] { null, values, factory });
		}
	}
}
