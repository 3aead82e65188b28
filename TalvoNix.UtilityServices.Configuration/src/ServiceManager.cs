/*
 * A singleton reads a list of dependent Windows services from an XML file in the install path,
 * stops and then starts each one once, and runs a low-priority background thread while any of them
 * has AutoRestart set. That thread starts any such service that is not Running every 60 seconds,
 * up to a daily limit per service. Initialize loads the list before it launches the monitor, and
 * Terminate clears the loop flag and then stops every managed service. Every start or stop,
 * including the public calls that take a service name and host, ends in BringServiceToStatus. That
 * method sends Start or Stop through a ServiceController, can wait up to two minutes for the
 * result, and logs the outcome.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace TalvoNix.UtilityServices.Configuration
{
	public class ServiceManager
	{

		#region "Public Members"

		/// <summary>
		/// The one instance used by outside callers and by ManagedService, which calls back through
		/// it to start, stop and look up services.
		/// </summary>
		public static readonly ServiceManager Instance = new ServiceManager();

		/// <summary>
		/// The order matters because the monitor thread walks mManagedServices. MonitorServices
		/// returns at once on this thread after it launches the worker.
		/// </summary>
		public void Initialize()
		{
			ReadServiceConfiguration();
			MonitorServices();
		}

		/// <summary>
		/// Clearing the flag first means the monitor loop restarts nothing more after its current
		/// sleep. Each service whose controller was obtained is then stopped, waiting up to the
		/// status timeout.
		/// </summary>
		public void Terminate()
		{
			MonitorInLoop = false;

			foreach (ManagedService service in mManagedServices)
			{
				service.Stop(true);
			}
		}

		#endregion

		#region "Private Members"

		private ServiceManager()
		{
		}

		#endregion

		#region "Service Monitoring"

		private const string ServiceConfigurationFileName = "ServiceConfiguration.xml";
		private const string DependentServicesTableName = "DependentServices";
		private const string LocalHost1 = "localhost";
		private const string LocalHost2 = "(local)";
		/// <summary>
		/// Minutes, used as the WaitForStatus timeout in BringServiceToStatus.
		/// </summary>
		private const int ServiceStatusChangeTimeOut = 2;
		/// <summary>
		/// Milliseconds between monitor passes, so one minute.
		/// </summary>
		private const int ServiceMonitorInterval = 60000;

		private Thread mServiceMonitorThread;
		private bool mMonitorInLoop;
		private object mMonitorInLoopLockObject = new object();
		private ArrayList mManagedServices = new ArrayList();

		/// <summary>
		/// One row of the DependentServices table, together with that service's controller and its
		/// per-day restart counters.
		/// </summary>
		private class ManagedService
		{
			public ManagedService(DataRow row)
			{
				mServiceName = Convert.IsDBNull(row["ServiceName"]) ? null : (string)row["ServiceName"];
				mServiceHost = Convert.IsDBNull(row["ServiceHost"]) ? null : (string)row["ServiceHost"];
				// A missing AutoRestart means the service is never restarted by the monitor. A
				// value that does not parse as a bool throws, and ReadServiceConfiguration catches
				// this and skips the remaining rows.
				mAutoRestart = Convert.IsDBNull(row["AutoRestart"]) ? false : bool.Parse(row["AutoRestart"].ToString());
				// A missing value allows one restart per day.
				mMaxRestartsPerDay = Convert.IsDBNull(row["MaxRestartsPerDay"]) ? 1 : int.Parse(row["MaxRestartsPerDay"].ToString());
			}

			/// <summary>
			/// Stops the service and waits, keeps the controller it got, then starts the service
			/// and waits. If the service could not be found, both steps do nothing because
			/// BringServiceToStatus ignores a null controller.
			/// </summary>
			public void InitialStart()
			{
				Instance.StopService(mServiceName, mServiceHost, true, out mServiceController);
				Instance.StartService(mServiceController);
			}

			public bool IsAutoRestart
			{
				get { return mAutoRestart; }
			}

			public int MaxRestartsPerDay
			{
				get { return mMaxRestartsPerDay; }
			}

			public void RestartIfNeeded()
			{
				if (IsAutoRestart)
				{
					// Check for new day
					if (mFirstRestart.DayOfYear != DateTime.Today.DayOfYear)
					{
						// New day, new limits
						mRestartsToday = 0;
					}

					// Example: with MaxRestartsPerDay 3, a fourth stopped check on the same day
					// does nothing until today's day of year differs from mFirstRestart.
					if (mRestartsToday < mMaxRestartsPerDay)
					{
						// Refresh the controller
						if (mServiceController != null)
						{
							// If Refresh fails, the controller is dropped so that a fresh one is
							// built just below.
							try
							{
								mServiceController.Refresh();
							}
							catch (Exception e)
							{
								mServiceController = null;
								LogManager.Log(e);
							}
						}

						if (mServiceController == null)
						{
							// This can still be null when the service cannot be found or reached.
							// In that case this pass restarts nothing and uses up none of the
							// daily limit.
							mServiceController = Instance.GetServiceController(mServiceName, mServiceHost);
						}

						bool restart = false;
						try
						{
							// Any status other than Running counts, including StartPending. In
							// that case StartService only waits, but the restart is still counted.
							restart = mServiceController == null ? false : (mServiceController.Status != ServiceControllerStatus.Running);
						}
						catch (Exception e)
						{
							mServiceController = null;
							LogManager.Log(e);
						}

						if (restart)
						{
							mRestartsToday++;
							// The date is set only on the first restart of a day, and that is the
							// value the day check compares against.
							if (mRestartsToday == 1)
							{
								mFirstRestart = DateTime.Today;
							}
							LogManager.Log(Level.Warning, "ServiceManager restarting '{0}' ({1}).", mServiceName, mRestartsToday);
							// Waits up to the status timeout on the monitor thread, so a slow
							// start delays the checks of the services after it.
							Instance.StartService(mServiceController);
						}
					}
				}
			}

			/// <summary>
			/// Does nothing if no controller was ever obtained, for example when the service name
			/// was not found.
			/// </summary>
			public void Stop(bool waitUntilStopped)
			{
				if (mServiceController != null)
				{
					Instance.StopService(mServiceController, waitUntilStopped);
				}
			}

			private string mServiceName;
			private string mServiceHost;
			private bool mAutoRestart;
			private int mMaxRestartsPerDay;
			private DateTime mFirstRestart;
			private int mRestartsToday;
			private ServiceController mServiceController;
		}

		/// <summary>
		/// The monitor thread reads this flag and Terminate clears it from another thread, hence
		/// the lock.
		/// </summary>
		private bool MonitorInLoop
		{
			get
			{
				lock (mMonitorInLoopLockObject)
				{
					return mMonitorInLoop;
				}
			}
			set
			{
				lock (mMonitorInLoopLockObject)
				{
					mMonitorInLoop = value;
				}
			}
		}

		/// <summary>
		/// Expects the XML to load into a DataSet with a DependentServices table that has
		/// ServiceName, ServiceHost, AutoRestart and MaxRestartsPerDay columns. A missing file or
		/// table leaves the list empty. Any error is logged and not thrown, and rows added before
		/// the error are kept.
		/// </summary>
		private void ReadServiceConfiguration()
		{
			try
			{
				// The parts are joined directly, so InstallPath must end with a directory
				// separator.
				string path = AppConfiguration.Instance.InstallPath + ServiceConfigurationFileName;
				if (File.Exists(path))
				{
					DataSet ds = new DataSet();
					ds.ReadXml(path);
					if (ds.Tables.Contains(DependentServicesTableName))
					{
						foreach (DataRow row in ds.Tables[DependentServicesTableName].Rows)
						{
							mManagedServices.Add(new ManagedService(row));
						}
					}
				}
			}
			catch (Exception e)
			{
				LogManager.Log(e);
			}
		}

		/// <summary>
		/// Runs twice. Called from Initialize, it only creates a background thread with itself as
		/// the entry point. On that thread it does the actual work.
		/// </summary>
		private void MonitorServices()
		{
			if (Thread.CurrentThread != mServiceMonitorThread)
			{
				mServiceMonitorThread = new Thread(new ThreadStart(MonitorServices));
				// A background thread, so it does not keep the process alive at exit.
				mServiceMonitorThread.IsBackground = true;
				mServiceMonitorThread.Name = "Service Monitor";
				mServiceMonitorThread.Priority = ThreadPriority.Lowest;
				mServiceMonitorThread.Start();
			}
			else
			{
				// The loop runs only if at least one service has AutoRestart. Otherwise the thread
				// ends after the initial starts.
				MonitorInLoop = false;

				foreach (ManagedService service in mManagedServices)
				{
					service.InitialStart();
					if (service.IsAutoRestart)
					{
						MonitorInLoop = true;
					}
				}

				while (MonitorInLoop)
				{
					// Sleep first to allow managed services to initially start
					Thread.Sleep(ServiceMonitorInterval);
					foreach (ManagedService service in mManagedServices)
					{
						// The flag is checked again before each service, so Terminate prevents
						// further restarts in the middle of a pass.
						if (MonitorInLoop)
						{
							service.RestartIfNeeded();
						}
					}
				}
			}
		}

		#endregion

		#region "OS ServiceController Management - Modified to include host"

		/// <summary>
		/// The start is skipped unless the stop reached Stopped. A service that is not found gives
		/// a null controller, and the call then returns false.
		/// </summary>
		public bool RestartService(string serviceName, string serviceHost, int millisecondsToSleepBetween)
		{
			ServiceController controller = GetServiceController(serviceName, serviceHost);
			bool success = StopService(controller, true);
			if (success)
			{
				Thread.Sleep(millisecondsToSleepBetween);
				success = StartService(controller);
			}
			return success;
		}

		public bool StartService(string serviceName, string serviceHost)
		{
			ServiceController controller;
			return StartService(serviceName, serviceHost, out controller);
		}

		/// <summary>
		/// The out controller is null when the service was not found.
		/// </summary>
		public bool StartService(string serviceName, string serviceHost, out ServiceController controller)
		{
			controller = GetServiceController(serviceName, serviceHost);
			return StartService(controller);
		}

		private bool StartService(ServiceController controller)
		{
			return BringServiceToStatus(controller, ServiceControllerStatus.Running, ServiceControllerStatus.StartPending, true);
		}

		public bool StopService(string serviceName, string serviceHost, bool waitUntilStopped)
		{
			ServiceController controller;
			return StopService(serviceName, serviceHost, waitUntilStopped, out controller);
		}

		public bool StopService(string serviceName, string serviceHost, bool waitUntilStopped, out ServiceController controller)
		{
			controller = GetServiceController(serviceName, serviceHost);
			return StopService(controller, waitUntilStopped);
		}

		private bool StopService(ServiceController controller, bool waitUntilStopped)
		{
			return BringServiceToStatus(controller, ServiceControllerStatus.Stopped, ServiceControllerStatus.StopPending, waitUntilStopped);
		}

		/// <summary>
		/// Returns true only if the controller ends in desiredStatus. If it is already there,
		/// nothing is sent or logged. If it is already in pendingStatus, no command is sent and the
		/// method only waits when asked. Example: stopping a Running service with waitForStatus
		/// false sends Stop, refreshes, and returns false while the status is still StopPending.
		/// </summary>
		private bool BringServiceToStatus(ServiceController controller, ServiceControllerStatus desiredStatus, ServiceControllerStatus pendingStatus, bool waitForStatus)
		{
			bool statusChanged = false;
			bool attempted = false;

			try
			{
				if (controller != null)
				{
					if (controller.Status != desiredStatus)
					{
						if (controller.Status != pendingStatus)
						{
							attempted = true;
							LogManager.Log(Level.Information, "ServiceManager {0} '{1}'.", GetStatusText(desiredStatus, StatusChangeStage.Attempt), controller.ServiceName);
							if (desiredStatus == ServiceControllerStatus.Running)
							{
								controller.Start();
							}
							else if (desiredStatus == ServiceControllerStatus.Stopped)
							{
								controller.Stop();
							}
							else
							{
								// Only Running and Stopped are supported targets.
								throw new ApplicationException(string.Format("BringServiceToStatus() did not expect '{0}'.", desiredStatus));
							}
						}

						if (waitForStatus)
						{
							// A timeout after two minutes throws into the catch below, so the call
							// returns false.
							controller.WaitForStatus(desiredStatus, new TimeSpan(0, ServiceStatusChangeTimeOut, 0));
						}

						// Status is cached on the controller, so without Refresh the check below
						// would see the old value.
						controller.Refresh();
					}

					statusChanged = (controller.Status == desiredStatus);

					if (attempted)
					{
						LogManager.Log(Level.Information, "ServiceManager {0} '{1}'.", GetStatusText(desiredStatus, (statusChanged ? StatusChangeStage.Success : StatusChangeStage.Failure)), controller.ServiceName);
					}
				}
			}
			catch (Exception e)
			{
				// When Start fails with an inner Win32Exception whose message reports the service
				// as already running, the start counts as a success and nothing is logged as an
				// error.
				if (desiredStatus == ServiceControllerStatus.Running && 
					e.InnerException is System.ComponentModel.Win32Exception &&
					e.InnerException.Message.IndexOf("service is already running") > -1)
				{
					// This is considered a success.
					statusChanged = true;
				}
				else
				{
					LogManager.Log(e);
				}

				// attempted is true only after Start or Stop was issued, so an error while only
				// reading the status gets no outcome line.
				if (attempted)
				{
					LogManager.Log(Level.Information, "ServiceManager {0} '{1}'.", GetStatusText(desiredStatus, (statusChanged ? StatusChangeStage.Success : StatusChangeStage.Failure)), controller.ServiceName);
				}
			}
			return statusChanged;
		}

		private enum StatusChangeStage
		{
			Attempt,
			Success,
			Failure
		}

		/// <summary>
		/// Builds the verb for log lines; for example, Running with Failure gives "failed to
		/// start". Any status other than Running or Stopped throws.
		/// </summary>
		private string GetStatusText(ServiceControllerStatus status, StatusChangeStage stage)
		{
			switch(stage)
			{
				case StatusChangeStage.Attempt:
					switch(status)
					{
						case ServiceControllerStatus.Stopped:
							return "stopping";
						case ServiceControllerStatus.Running:
							return "starting";
					}
					break;
				case StatusChangeStage.Success:
					switch(status)
					{
						case ServiceControllerStatus.Stopped:
							return "stopped";
						case ServiceControllerStatus.Running:
							return "started";
					}
					break;
				case StatusChangeStage.Failure:
					switch(status)
					{
						case ServiceControllerStatus.Stopped:
							return "failed to stop";
						case ServiceControllerStatus.Running:
							return "failed to start";
					}
					break;
			}
			throw new Exception("Unexpected ServiceControllerStatus");
		}

		private string GetSuccessText(ServiceControllerStatus status)
		{
			switch (status)
			{
				case ServiceControllerStatus.Stopped:
					return "stopping";
				case ServiceControllerStatus.Running:
					return "starting";
				default:
					return status.ToString();
			}
		}

		/// <summary>
		/// Maps null, empty, "localhost" and "(local)" in any letter case to ".", which
		/// ServiceController takes as the local machine. Any other host is returned in lower case;
		/// for example, "LOCALHOST" becomes ".".
		/// </summary>
		private string GetServiceControllerHostName(string serviceHost)
		{
			if (serviceHost != null)
			{
				serviceHost = serviceHost.ToLower();
				if (serviceHost == string.Empty || serviceHost == LocalHost1 || serviceHost == LocalHost2)
				{
					serviceHost = null;
				}
			}
			if (serviceHost == null)
			{
				serviceHost = ".";
			}
			return serviceHost;
		}

		/// <summary>
		/// Returns null instead of throwing when the host cannot be reached or the service does not
		/// exist, and logs the failure with the normalized host.
		/// </summary>
		private ServiceController GetServiceController(string serviceName, string serviceHost)
		{
			ServiceController controller = null;
			try
			{
				serviceHost = GetServiceControllerHostName(serviceHost);
				controller = new ServiceController(serviceName, serviceHost);
				// Refresh queries the service at once, so lookup problems are raised inside this
				// try and not at a later call.
				controller.Refresh();
				ValidateServiceController(ref controller);
			}
			catch (Exception e)
			{
				LogManager.Log(Level.Information, "Failed to create ServiceController for service '{0}' on host '{1}'.", serviceName, serviceHost);
				LogManager.Log(e);
			}
			return controller;
		}

		private void ValidateServiceController(ref ServiceController controller)
		{
			// If the service does not exist, the ServiceName property is null.
			// No exception is thrown until an additional method is called.
			try
			{
				if (controller.ServiceName == null)
				{
					controller = null;
				}
			}
			catch (InvalidOperationException)
			{
				// An InvalidOperationException from reading ServiceName also means the service is
				// treated as absent.
				controller = null;
			}
		}

		#endregion

	}
}
