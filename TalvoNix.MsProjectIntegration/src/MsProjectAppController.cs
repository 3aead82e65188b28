/*
 * Runs one Microsoft Project instance through COM automation as a lazily created singleton.
 * Construction takes over or starts the WINPROJ process, saves and overrides a few application
 * options, and on versions up to 12 swaps the command bars for a reduced set. Callers then load or
 * create a job's .mpp file and show or hide the Project window through Win32 calls, after checking
 * for modal dialogs or print preview. Dispose undoes the option and command-bar changes, quits
 * Project without saving and clears the singleton, so the next Instance access starts over. Many
 * COM calls wait for input idle first and are wrapped so that one failing step does not stop the
 * rest.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Msp = Microsoft.Office.Interop.MSProject;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.MsProjectIntegration
{
	/// <summary>
	/// Summary description for MsProjectAppController.
	/// </summary>
	public class MsProjectAppController
	{
		#region Fields

		/// <summary>
		/// Singleton backing Instance; null both before first use and after Dispose, which is what
		/// IsDisposed and IsInitialized test.
		/// </summary>
		private static MsProjectAppController mInstance;
		/// <summary>
		/// Holds the user-facing message of the last failed start or project load; it is set but
		/// never cleared here, so callers should read it right after a failure.
		/// </summary>
		public static string mCouldNotInitializeError;

		/// <summary>
		/// Passed for every optional COM argument that is left at Project's default.
		/// </summary>
		private static readonly object mEmpty = Type.Missing;

		private Msp.Application mProjectApp;
		private Process mProjectProcess;
		/// <summary>
		/// Handle of Project's top-level main window, found by window class; used for show/hide,
		/// focus and as the owner that dialogs are matched against.
		/// </summary>
		private IntPtr mProjectHwnd = IntPtr.Zero;
		private IntPtr mMdiHwnd = IntPtr.Zero;
		private CommandBars mCommandBars;
		/// <summary>
		/// UI thread of the Project main window, taken from its handle at construction.
		/// </summary>
		private int mProjectThreadId;

		/// <summary>
		/// Last state set through SetProjectVisible, not a live window query; the dialog checks
		/// read it to tell a hidden Project from a visible one.
		/// </summary>
		private bool mProjectVisible;

		/// <summary>
		/// One ToolBarController per original command bar; each holds that bar's initial state so
		/// Dispose can put it back.
		/// </summary>
		private ArrayList mToolBarControllers = new ArrayList();
		private CancelEventArgs mHidingArgs = new CancelEventArgs();

		/// <summary>
		/// Kept in a field so the delegate passed to EnumWindows stays referenced while native code
		/// calls it.
		/// </summary>
		private Win32.EnumChildProcCallback mEnumChildWindowCallback;

		/// <summary>
		/// Reason text from the last IsSafeToHideOrAccess call, exposed through
		/// WhyCantHideOrAccess; static, so it outlives the instance.
		/// </summary>
		private static string mWhyCantHideOrAccess;
		/// <summary>
		/// Static cache of the resolved Gantt view name, shared by every instance created during
		/// the process lifetime.
		/// </summary>
		private static string mDefaultView = null;
		/// <summary>
		/// Zero means the version has not been read yet; see Version.
		/// </summary>
		private double mVersion = 0.0;

		private const Msp.PjViewType DefaultViewType = Msp.PjViewType.pjCalendarView;
		private const Msp.PjViewScreen DefaultScreen = Msp.PjViewScreen.pjGantt;
		private const Msp.PjItemType DefaultItemType = Msp.PjItemType.pjTaskItem;
		private const string DefaultViewName = "Gantt Chart";

		private const bool mProjectSummary = true;
		private const bool mDisplayOutlineNumber = true;
		private const bool mDisplaySummaryTasks = true;
		private const bool mDisplayWindowsInTaskbar = false;
		private const double VersionProject2007 = 12;

		/// <summary>
		/// Values written back to Project in SetApplicationOptions(true); only calculation, cancel
		/// key and cell drag-and-drop are read from Project at start-up.
		/// </summary>
		private bool mOldProjectSummary;
		private bool mOldDisplayOutlineNumber;
		private bool mOldDisplaySummaryTasks = true;
		private bool mOldDisplayWindowsInTaskbar = true;
		private bool mOldCellDragAndDrop;

		private Msp.PjEnableCancelKey mOldEnableCancelKey;
		private Msp.PjCalculation mOldCalculation;
		
		/// <summary>
		/// Process name used both to find a running Project and to confirm it is still alive.
		/// </summary>
		protected internal const string MsProjectProcessName = "WINPROJ";
		
		/// <summary>
		/// Window class searched for among the desktop's top-level windows to find Project's main
		/// window.
		/// </summary>
		protected internal const string MsProjectMainWindowClassName = "JWinproj-WhimperMainClass";

		private const int MsProjectAppBorderWidth = 1;

		/// <summary>
		/// Upper bound in milliseconds for each input-idle wait and for the project-open poll in
		/// LoadDocument.
		/// </summary>
		private const int MaxInputIdleWaitTime = 10 * 1000; // 10s

		/// <summary>
		/// Set by EnumProjectChildren when a window owned by Project carries the modal-dialog-frame
		/// style; reset before each enumeration.
		/// </summary>
		private bool mIsPopupVisible;
		IntPtr mStylesPtr = IntPtr.Zero;

		#endregion

		#region Construction

		/// <summary>
		/// application is in embedded mode
		/// </summary>
		private MsProjectAppController()
		{
			// The window and thread lookups run only when an Automation object was obtained;
			// otherwise mProjectApp stays null and the next Instance access tries again.
			if (InitProjectAppInstance())
			{
				// The first top-level window with Project's class is taken, so this assumes the
				// process just started or kept is the only Project instance.
				mProjectHwnd = Win32.FindWindowEx(Win32.GetDesktopWindow(), IntPtr.Zero, MsProjectMainWindowClassName, null);

				// I'm sure there is a more elegant way to do this.
				mProjectThreadId = Win32.GetWindowThreadProcessId(mProjectHwnd, 0);

				try
				{
					// Options are changed before the menus so that, if either step throws,
					// Shutdown quits Project and mProjectApp becomes null, making Instance retry
					// on next access.
					SetApplicationOptions(false);

					PrepareMenus();
				}
				catch(Exception ex)
				{
					Shutdown();
					mCouldNotInitializeError = string.Format("{0}\n\n{1}", UIContent.MsProjectErrorCouldNotStart, ex.Message);
					LogManager.Log(Level.Error, ex);
				}
			}
		}

		#endregion

		#region Instance

		/// <summary>
		/// Builds a new controller when none exists or when the last one failed to get an
		/// Automation object, so a failed start is retried on each access and
		/// mCouldNotInitializeError is refreshed.
		/// </summary>
		public static MsProjectAppController Instance
		{
			get
			{
				if ((mInstance == null) || (mInstance.mProjectApp == null))
				{
					mInstance = new MsProjectAppController();
				}

				return mInstance;
			}
		}

		public static Msp.Application MsProjectApplication
		{
			get
			{
				return Instance.mProjectApp;
			}
		}

		/// <summary>
		/// True once any controller was built, even one that failed to start Project.
		/// </summary>
		public static bool IsInitialized
		{
			get
			{
				// this accessor avoids unnecessary class-object construction resulting from a call to the Instance accessor
				return (mInstance != null);
			}
		}

		/// <summary>
		/// Reads Project's version string once, using the invariant culture so "12.0" parses to 12
		/// everywhere. If parsing fails the value stays 1.0, which makes every version test take
		/// the oldest-version branch. Example: "14.0" gives 14, so PrepareMenus skips command bars
		/// and SetDefaultView uses ViewApplyEx.
		/// </summary>
		private double Version
		{
			get
			{
				if (mVersion < 1.0)
				{
					mVersion = 1.0;
					try
					{
						mVersion = double.Parse(mProjectApp.Version, ThreadCultureHelper.InvariantCulture);
					}
					catch
					{

					}
				}
				return mVersion;
			}
		}

		/// <summary>
		/// Reports whether any WINPROJ process exists; when none does, raises DisposeRequested with
		/// this controller as sender and null event arguments.
		/// </summary>
		public bool VerifyProjectIsRunning()
		{
			bool projectIsRunning = Process.GetProcessesByName(MsProjectProcessName).Length != 0;
			if (!projectIsRunning)
			{
				DisposeRequested(this, null);
			}
			return projectIsRunning; 
		}

		// Wait for MS Project to respond ... to avoid talking to MS Project before it's ready.
		public void WaitForInputIdle()
		{
			// Does nothing when no Project process was found, and returns after at most 10 seconds
			// even if Project is still busy.
			if (mProjectProcess != null)
			{
				mProjectProcess.WaitForInputIdle(MaxInputIdleWaitTime);
			}
		}

		/// <summary>
		/// Returns false and sets mCouldNotInitializeError when Project cannot be used. A Project
		/// process whose main window is missing or hidden is killed when the SecurityManager check
		/// returns false; a visible window, or a check that returns true, stops start-up with the
		/// already-running message. The COM message filter is registered before creating the
		/// Automation object.
		/// </summary>
		private bool InitProjectAppInstance()
		{
			bool okToProceed = true;

			try
			{
				// get existing Project process (if any) ... so that we can collaborate with the user's existing Project instance
				Process projectProcess = GetProjectProcess();

				if (projectProcess != null)
				{
					// determine if the Project main window exists
					IntPtr projectMainWindow = Win32.FindWindowEx(Win32.GetDesktopWindow(), IntPtr.Zero, MsProjectMainWindowClassName, null);

					if (((projectMainWindow == IntPtr.Zero) || (!Win32.IsWindowVisible(projectMainWindow)))
						&& !SecurityManager.Instance.CheckForMultipleInstances())
					{
						// Killing the process here lets the creation loop below start a fresh
						// Project that this controller owns.
						projectProcess.Kill();
						// Allow code to fall through to create a new Project App instance
					}
					else
					{
						// user's existing MS Projcet instance is open, so we can't proceed
						okToProceed = false;

						// notify the user that we can't collaborate because their instance of MS Project is open
						mCouldNotInitializeError = UIContent.MsProjectErrorAlreadyRunning;
					}
				}

				if (okToProceed)
				{
					// turn on message filtering so that we handle retries ourselves
					MessageFilter.Register();

					// Start Project process and get the Project Automation object's interface.
					while (mProjectApp == null)
					{
						// Retries without limit while creation fails with the "Server execution
						// failed" message; any other failure leaves the loop and is handled by the
						// outer catch.
						try
						{
							mProjectApp = new Msp.Application();

							// Takes the Project process after creation so WaitForInputIdle has a
							// process to wait on; if none is found mProjectProcess keeps its
							// previous value.
							projectProcess = GetProjectProcess();
							if (projectProcess != null)
							{
								mProjectProcess = projectProcess;
							}
						}
						catch (System.Exception ex)
						{
							// we shouldn't expect to catch this exception, but if we do then we should try again
							if (ex.Message == "Server execution failed")
							{
								LogManager.Log(Level.Information, ex.Message + " (MSProject trying again)");
								continue;
							}

							// if the cause isn't our known exception, then attempt to pass-through
							throw;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Shutdown();
				okToProceed = false;
				mCouldNotInitializeError = string.Format("{0}\n\n{1}", UIContent.MsProjectErrorCouldNotStart, ex.Message);
				LogManager.Log(Level.Error, ex);
			}

			return okToProceed;
		}

		/// <summary>
		/// Returns the last WINPROJ process that reached input idle, or null when none exists.
		/// Processes that throw while waiting (exited or without a message loop) are skipped. The
		/// wait here has no timeout, unlike WaitForInputIdle.
		/// </summary>
		private Process GetProjectProcess()
		{
			Process[] processes = Process.GetProcessesByName(MsProjectProcessName);
			Process mainProjectProcess = null;

			if (processes.Length > 0)
			{
				foreach (Process process in processes)
				{
					try
					{
						// make sure the process is in a state to answer our calls
						process.WaitForInputIdle();
						mainProjectProcess = process;
					}
					catch (InvalidOperationException )
					{
					}
					catch (Win32Exception )
					{
					}
				}
			}

			return mainProjectProcess;
		}

		/// <summary>
		/// Quits Project without saving and drops the Automation object and process; quit errors
		/// are ignored so the references are still cleared. Does nothing, including the filter
		/// revoke, when mProjectApp is already null.
		/// </summary>
		private void Shutdown()
		{
			if (mProjectApp != null)
			{
				try
				{
					try
					{
						WaitForInputIdle();
						mProjectApp.Quit(Msp.PjSaveType.pjDoNotSave);
					}
					catch { }
					OfficeUtils.Nr(mProjectApp);
					mProjectApp = null;
					mProjectProcess = null;
				}
				finally
				{
					// keep MessageFilter in force until after MS Project is shut down
					MessageFilter.Revoke();
				}
			}
		}

		/// <param name="reset"></param>
		private void SetApplicationOptions(bool reset)
		{
			// false saves the current calculation, cancel-key and drag-and-drop settings and
			// applies this controller's settings; true writes the saved values back.
			if (!reset)
			{
				WaitForInputIdle();
				try
				{
					mOldCalculation = mProjectApp.Calculation;
				}
				catch { }
				try
				{
					mOldEnableCancelKey = mProjectApp.EnableCancelKey;
				}
				catch { }
				try
				{
					mOldCellDragAndDrop = mProjectApp.CellDragAndDrop;
				}
				catch { }

				WaitForInputIdle();
				// Both calls set the same four options; from version 12 up their positions line up
				// with ProjectSummary, DisplayOutlineNumber, DisplaySummaryTasks and
				// DisplayWindowsInTaskbar in this class's own OptionsView parameter list, while
				// the older form places the last three one slot earlier.
				if (Version < VersionProject2007)
				{
					mProjectApp.OptionsView(mEmpty, mEmpty, true, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, true, mEmpty, mEmpty, true, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, false, mEmpty);
				}
				else
				{
					mProjectApp.OptionsView(mEmpty, mEmpty, true, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, true, mEmpty, mEmpty, true, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, false);
				}


				WaitForInputIdle();
				mProjectApp.OptionsSave(mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, false, mEmpty, mEmpty, mEmpty, mEmpty);


				WaitForInputIdle();
				try
				{
					// Each setting is written in its own try so one rejected property does not
					// stop the others.
					mProjectApp.Calculation = Msp.PjCalculation.pjAutomatic;
				}
				catch { }
				try
				{
					mProjectApp.EnableCancelKey = Msp.PjEnableCancelKey.pjDisabled;
				}
				catch { }
				try
				{
					mProjectApp.CellDragAndDrop = false;
				}
				catch { }
			}
			else
			{
				//restore app options
				WaitForInputIdle();
				if (Version < VersionProject2007)
				{
					mProjectApp.OptionsView(mEmpty, mEmpty, mOldProjectSummary, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mOldDisplayOutlineNumber
						, mEmpty, mEmpty, mOldDisplaySummaryTasks, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mOldDisplayWindowsInTaskbar, mEmpty);
				}
				else
				{
					mProjectApp.OptionsView(mEmpty, mEmpty, mOldProjectSummary, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty
						, mOldDisplayOutlineNumber, mEmpty, mEmpty, mOldDisplaySummaryTasks, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty
						, mOldDisplayWindowsInTaskbar);
				}


				WaitForInputIdle();
				try
				{
					mProjectApp.Calculation = mOldCalculation;
				}
				catch { }
				try
				{
					mProjectApp.EnableCancelKey = mOldEnableCancelKey;
				}
				catch { }
				try
				{
					mProjectApp.CellDragAndDrop = mOldCellDragAndDrop;
				}
				catch { }
			}
		}

		public virtual bool OptionsView(object DefaultView, object DateFormat, object ProjectSummary, object DisplayStatusBar, object DisplayEntryBar, object DisplayScrollBars, object CurrencySymbol, object SymbolPlacement, object CurrencyDigits, object ProjectCurrency, object DisplayOutlineNumber, object DisplayOutlineSymbols, object DisplayNameIndent, object DisplaySummaryTasks, object DisplayOLEIndicator, object DisplayExternalSuccessors, object DisplayExternalPredecessors, object CrossProjectLinksInfo, object AcceptNewExternalData, object DisplayWindowsInTaskbar)
		{
			return false;
		}

		#endregion

		#region mProjectApp

		private void HideTitleBar()
		{
			IntPtr currentWindowStylePtr = Win32.GetWindowLongPtr(mProjectHwnd, Win32.GWL_STYLE);
			Int64 currentWindowStyle = currentWindowStylePtr.ToInt64();
			
			// remove window borders
			currentWindowStyle -= 0x00080000; // WS_SYSMENU
			currentWindowStyle -= 0x00010000; // WS_MAXIMIZEBOX
			currentWindowStyle -= 0x00020000; // WS_MINIMIZEBOX
			currentWindowStyle -= 0x00C00000; // WS_CAPTION
			currentWindowStyle -= 0x00040000; // WS_THICKFRAME

			currentWindowStylePtr = new IntPtr(currentWindowStyle);

			Win32.SetWindowLongPtr(mProjectHwnd, Win32.GWL_STYLE, currentWindowStylePtr);
		}

		/// <summary>
		/// Shows or hides Project's main window and records the state in mProjectVisible, which the
		/// dialog checks rely on.
		/// </summary>
		private void SetProjectVisible(bool visible)
		{
			Win32.ShowWindow(mProjectHwnd, visible ? Win32.SW_SHOW : Win32.SW_HIDE);
			mProjectVisible = visible;
		}

		/// <summary>
		/// Runs only when Version is 12 or lower. Every existing bar is snapshotted and disabled,
		/// menu items are removed, then the menu bar, the Formatting bar and a new bar are stacked
		/// on rows 0, 1 and 2. Any failure is logged at debug level and leaves the bars partly
		/// changed.
		/// </summary>
		private void PrepareMenus()
		{
			if (Version > VersionProject2007)
			{
				// commandbars are not used on later versions
				return;
			}

			try
			{
				WaitForInputIdle();

				// make all existing menu/toolbars go away
				mCommandBars = mProjectApp.CommandBars;
				foreach (CommandBar commandBar in mCommandBars)
				{
					ToolBarController toolBarController = new ToolBarController(commandBar);
					toolBarController.DisableBar();

					mToolBarControllers.Add(toolBarController);
				}

				CleanMenuBar();

				CommandBar bidStandardToolBar = CreateBidBar();

				CommandBar formattingToolBar = mCommandBars["Formatting"];
				CommandBar menuBar = mCommandBars["Menu Bar"];
				menuBar.Enabled = true;
				menuBar.RowIndex = 0;

				formattingToolBar.Visible = true;
				formattingToolBar.RowIndex = 1;

				bidStandardToolBar.Visible = true;
				bidStandardToolBar.RowIndex = 2;

				OfficeUtils.Nr(bidStandardToolBar);
				OfficeUtils.Nr(formattingToolBar);
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Debug, ex);
			}
		}

		/// <summary>
		/// Adds a temporary bar at the top (fourth argument true), so Project does not keep it
		/// after the session. The BeginGroup lines start new groups, and the protection flags block
		/// both customizing and hiding the bar.
		/// </summary>
		private CommandBar CreateBidBar()
		{
			CommandBar barStandard = mCommandBars.Add("Standard (Bid Studio)", MsoBarPosition.msoBarTop, false, true);
			barStandard.Controls.Add(1, 2521, "FilePrint Copies:=1", mEmpty, true);
			barStandard.Controls.Add(1, 109, "FilePrintPreview", mEmpty, true);
			barStandard.Controls.Add(1, 2, "SpellingCheck", mEmpty, true);
			barStandard.Controls.Add(1, 21, "EditCut", mEmpty, true).BeginGroup = true;
			barStandard.Controls.Add(1, 19, "EditCopy", mEmpty, true);
			barStandard.Controls.Add(1, 22, "EditPaste", mEmpty, true);
			barStandard.Controls.Add(1, 108, "FormatPainter", mEmpty, true);
			barStandard.Controls.Add(1, 1576, "InsertHyperlink", mEmpty, true).BeginGroup = true;
			barStandard.Controls.Add(1, 2169, "LinkTasks", mEmpty, true).BeginGroup = true;
			barStandard.Controls.Add(1, 2137, "UnlinkTasks", mEmpty, true);
			barStandard.Controls.Add(1, 3202, "SplitTask", mEmpty, true);
			barStandard.Controls.Add(1, 960, "CalculateProject", mEmpty, true);
			barStandard.Controls.Add(1, 2478, "InformationDialog", mEmpty, true).BeginGroup = true;
			barStandard.Controls.Add(1, 1758, "InsertNotes", mEmpty, true);
			barStandard.Controls.Add(4, 40397, "", mEmpty, true).BeginGroup = true;
			barStandard.Controls.Add(1, 444, "ZoomIn", mEmpty, true).BeginGroup = true;
			barStandard.Controls.Add(1, 445, "ZoomOut", mEmpty, true);
			barStandard.Controls.Add(1, 2168, "GotoTaskDates", mEmpty, true);
			barStandard.Protection = MsoBarProtection.msoBarNoCustomize;
			barStandard.Protection |= MsoBarProtection.msoBarNoChangeVisible;

			return barStandard;
		}

		/// <summary>
		/// Captions must match exactly, accelerator ampersands included; items that are missing are
		/// skipped silently by DeleteMenuControl.
		/// </summary>
		private void CleanMenuBar()
		{
			DeleteMenuControl("File", "&New...");
			DeleteMenuControl("File", "&Open...");
			DeleteMenuControl("File", "Save On&line");
			DeleteMenuControl("File", "Save &As...");
			DeleteMenuControl("File", "Save As Web Pa&ge...");
			DeleteMenuControl("File", "Save &Workspace...");
			DeleteMenuControl("File", "Pu&blish...");
			DeleteMenuControl("File", "Sav&e for Sharing");
			DeleteMenuControl("File", "Work O&ffline");
			DeleteMenuControl("File", "[Recently Used Files]");
			DeleteMenuControl("File", "E&xit");
			DeleteMenuControl("Edit", "Can't Undo");
			DeleteMenuControl("Edit", "Can't Redo");

			DeleteMenuControl("Insert", "&Project...");

			DeleteMenuControl("Tools", "&Macro");
			DeleteMenuControl("Tools", "Local Pro&ject Cache");
			DeleteMenuControl("Customize", "&Toolbars...");
			DeleteMenuControl("Tools", "&Options...");
			DeleteMenuControl("Tools", "&Enterprise Options");

			DeleteMenuControl("Outline", "&Indent");
			DeleteMenuControl("Outline", "&Outdent");
			DeleteMenuControl("Project", "&WBS");

			DeleteMenuControl("Menu Bar", "&Collaborate");
		}

		private void DeleteMenuControl(string menuName, string controlCaption)
		{
			try
			{
				// Delete(true) removes the control only for this session; if that throws, the
				// control is hidden instead, and if that also fails it is left as is.
				mCommandBars[menuName].Controls[controlCaption].Delete(true);
			}
			catch
			{
				try
				{
					mCommandBars[menuName].Controls[controlCaption].Visible = false;
				}
				catch
				{
				}
			}
		}

		#endregion

		#region Accessors

		/// <summary>
		/// Returns false when there is no Automation object; otherwise hides Project so callers
		/// start from a hidden window.
		/// </summary>
		public bool Init()
		{
			bool isInitialized = false;

			if (mProjectApp != null)
			{
				if (this.Visible)
				{
					this.Visible = false;
				}

				isInitialized = true;
			}

			return isInitialized;
		}

		public bool Visible
		{
			get
			{
				return ((mProjectApp != null) && (Win32.IsWindowVisible(mProjectHwnd)));
			}
			// Ignored once disposed. Showing an already visible window restores and focuses it
			// instead. Hiding a visible window also refreshes the main MDI window and moves focus
			// there. The DialogManager flag is updated every time, even when nothing else changed.
			set
			{
				if (IsDisposed)
				{
					return;
				}

				if ((value) && (!this.Visible))
				{
					SetProjectVisible(true);
				}
				else if ((value) && (this.Visible))
				{
					RestoreProject();
				}
				else if ((!value) && (this.Visible))
				{
					SetProjectVisible(false);
					DialogManager.Instance.RefreshMainMdiWindow();
					Win32.SetFocus(mMdiHwnd);
				}

				DialogManager.Instance.mIsProjectScheduleInUse = Visible;
			}
		}

		/// <summary>
		/// Restores the window from minimized or maximized state, then focuses it or its blocking
		/// dialog.
		/// </summary>
		private void RestoreProject()
		{
			if (IsDisposed)
			{
				return;
			}

			Win32.RestoreHwnd(mProjectHwnd);
			this.FocusProject();
		}


		public bool IsProjectFocused
		{
			get
			{
				return (Win32.GetForegroundWindow() == mProjectHwnd);
			}
		}

		public IntPtr ProjectHwnd
		{
			get
			{
				return mProjectHwnd;
			}
		}

		public int ProjectThreadId
		{
			get
			{
				return mProjectThreadId;
			}
		}

		/// <summary>
		/// Example: job code "A1" maps to A1.mpp inside the folder returned for that job.
		/// </summary>
		internal static FileReference GetProjectLocalFileReference(string jobCode)
		{
			return new FileReferenceLocalPath(Path.Combine(BidBuildServerProxyUtility.GetJobFolder(jobCode), jobCode + ".mpp"));
		}

		/// <summary>
		/// Returns the job's project, activated. isNew is true only when no loaded or local copy
		/// existed and a new file was made from the template. On any failure the error is logged
		/// and stored in mCouldNotInitializeError, and the result may be null.
		/// </summary>
		public Msp.Project ActivateProject(Job job, bool readOnly, out bool isNew)
		{
			isNew = false;

			Msp.Project result = null;

			try
			{
				result = LoadDocument(job, readOnly);

				if (result == null)
				{
					if (readOnly)
					{
						LogManager.Log(Level.Error, "Attempting to create a read-only project is not recommended.");
					}

					// project doesn't exist yet, create a new one
					result = CreateProject(GetProjectLocalFileReference(job.Code));
					isNew = true;
				}

				// Activate is skipped when the project is already active.
				if (result != mProjectApp.ActiveProject)
				{
					result.Activate();
				}
			}
			catch(Exception ex)
			{
				mCouldNotInitializeError = string.Format(UIContent.MsProjectErrorCouldNotLoadProject, job.Code, ex.Message);
				LogManager.Log(Level.Error, ex);
			}
			
			return result;
		}

		/// <summary>
		/// InstallPath is joined by plain concatenation, so it must end with a path separator. The
		/// project is added without the project-information dialog or the template picker, then
		/// saved at once as .mpp after its folder is created, so later loads find it on disk.
		/// </summary>
		private Msp.Project CreateProject(FileReference projectFile)
		{
			// create the project in a hidden state

			string projectTemplate = AppConfiguration.Instance.InstallPath + @"Templates\Template.mpt";
			
			Msp.Projects projects = mProjectApp.Projects;
			Msp.Project result = projects.Add(false, projectTemplate, false);
			OfficeUtils.Nr(projects);

			DataAccessManager.CreateParentDirectory(projectFile.PhysicalPath);

			result.SaveAs(projectFile.PhysicalPath, Msp.PjFileFormat.pjMPP, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty);

			return result;
		}

		/// <summary>
		/// When a dialog or print preview blocks Project, focus goes to that dialog instead.
		/// Otherwise, if Project is not already foreground, SetFocus is tried first and
		/// SetForegroundWindow is used when it returns zero.
		/// </summary>
		public void FocusProject()
		{
			bool isSafeToAccess = IsSafeToHideOrAccess2;
			
			if (!isSafeToAccess)
			{
				//focus on the safe-to-hide dialog
				FocusProjectDialog();
			}
			else if (!IsProjectFocused)
			{
				if (Win32.SetFocus(mProjectHwnd) == IntPtr.Zero)
				{
					Win32.SetForegroundWindow(mProjectHwnd);
				}
			}
		}

		/// <summary>
		/// gets the callback
		/// </summary>
		/// <returns></returns>
		private Win32.EnumChildProcCallback EnumChildWindowCallback
		{
			get
			{
				if (mEnumChildWindowCallback == null)
				{
					mEnumChildWindowCallback = new Win32.EnumChildProcCallback(EnumProjectChildren);
				}
				return mEnumChildWindowCallback;
			}
		}

		/// <summary>
		/// begins the iteration through the child windows.
		/// </summary>
		public void FocusProjectDialog()
		{
			// lParam 1 tells EnumProjectChildren to bring the first dialog it finds to the front.
			mIsPopupVisible = false;
			Win32.EnumWindows(EnumChildWindowCallback, new IntPtr(1));
		}

		/// <summary>
		/// Returns true when Project can be hidden or automated, and otherwise sets the reason
		/// text. A modal dialog only blocks while Project is visible; print preview blocks in both
		/// states. For a visible Project a Version read is also made, since a COM exception from it
		/// is taken as an open dialog when the process is still alive and as an unexpected halt
		/// otherwise.
		/// </summary>
		public bool IsSafeToHideOrAccess
		{
			get
			{
				mWhyCantHideOrAccess = String.Empty;
				//begin enum children to search for child dialog
				mIsPopupVisible = false;
				Win32.EnumWindows(EnumChildWindowCallback, IntPtr.Zero);
				if (!mProjectVisible || !mIsPopupVisible)
				{
					//check for print preview
					if (Win32.FindWindowEx(mProjectHwnd, IntPtr.Zero, "Winproj-Preview", null) == IntPtr.Zero)
					{
						try
						{
							//an extra check...will throw exception if modal dialogs are open
							if (mProjectVisible)
							{
								string version = mProjectApp.Version;
							}
							return true;
						}
						catch (COMException )
						{
							if (VerifyProjectIsRunning())
							{
								mWhyCantHideOrAccess = UIContent.MsProjectErrorDialogOpen;
								return false;
							}
							else
							{
								mWhyCantHideOrAccess = UIContent.MsProjectErrorUnexpectedHalt;
								return false;
							}
						}
					}
					mWhyCantHideOrAccess = UIContent.MsProjectErrorPrintPreviewOpen;
				}
				else if (mIsPopupVisible)
				{
					mWhyCantHideOrAccess = UIContent.MsProjectErrorDialogOpen;
				}
				return false;
			}
		}

		public static string WhyCantHideOrAccess
		{
			get
			{
				return mWhyCantHideOrAccess;
			}
		}

		/// <summary>
		/// Same checks as IsSafeToHideOrAccess without the COM probe or reason text. Example:
		/// Project hidden with a dialog open still gives true, as long as no print preview window
		/// exists.
		/// </summary>
		public bool IsSafeToHideOrAccess2
		{
			get
			{
				mIsPopupVisible = false;
				Win32.EnumWindows(EnumChildWindowCallback, IntPtr.Zero);
				if (!mProjectVisible || !mIsPopupVisible)
				{
					//check for print preview
					if (Win32.FindWindowEx(mProjectHwnd, IntPtr.Zero, "Winproj-Preview", null) == IntPtr.Zero)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Called for each top-level window; only windows whose GetParent result is Project's main
		/// window count. Each such window overwrites mIsPopupVisible with its modal-frame bit.
		/// Returning false stops the enumeration at the first dialog found, so the flag stays true
		/// once set. mStylesPtr is written for every window visited.
		/// </summary>
		private bool EnumProjectChildren(IntPtr hwnd, IntPtr lParam)
		{
			mStylesPtr = Win32.GetWindowLongPtr(hwnd, Win32.GWL_EXSTYLE);

			if (Win32.GetParent(hwnd) == mProjectHwnd)
			{
				long lParamVal = mStylesPtr.ToInt64();

				mIsPopupVisible = (lParamVal & 0x00000001) != 0; // WS_EX_DLGMODALFRAME
				if (lParam.ToInt64() == 1 && mIsPopupVisible)
				{
					Win32.SetForegroundWindow(mProjectHwnd);
					Win32.SetFocus(hwnd);
				}
				if ((lParamVal & 0x00000001) != 0)
				{
					LogManager.Log(Level.Debug, "Project Dialog Open: ClassName={0}, Caption={1}, Handle={2}", Win32.GetClassName(hwnd), Win32.GetCaption(hwnd), hwnd);
				}
			}
			return !mIsPopupVisible;
		}

		/// <summary>
		/// Reuses a loaded copy when there is one, offering to reload a read-only copy. Otherwise
		/// it downloads the server copy if the server has one, opens the local file and finds it in
		/// Projects by full path, ignoring case. Errors are logged and the result so far is
		/// returned, null when nothing was found.
		/// </summary>
		private Msp.Project LoadDocument(Job job, bool readOnly)
		{
			FileReference projectFile = GetProjectLocalFileReference(job.Code);

			Msp.Project result = GetLoadedProject(projectFile); 

			if ((result != null) && (result.ReadOnly))
			{
				// Answering No keeps the loaded read-only copy and returns it; Yes closes it
				// without saving so a fresh copy is downloaded and opened below.
				if (Utility.MessageBoxShow(UIContent.MsProjectPromptRefreshProjectText, UIContent.MsProjectPromptRefreshProjectTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// close the project now.
					result.Activate();
					mProjectApp.FileClose(Msp.PjSaveType.pjDoNotSave, mEmpty);
					result = null;
				}
			}

			// ask the server for a cached copy of the Job file in the user's cache folder
			if (result == null && BusinessObjectFactory.JobFileExists(job.Code, job.Code + ".mpp"))
			{
				BusinessObjectFactory.DownloadJobFile(job.Code, job.Code + ".mpp");
			}

			// load project if it is not currently loaded
			Msp.Projects tempProjects = null;
			try
			{
				if ((result == null) && (projectFile.Exists))
				{
					// open the MS project, wait if this process is busy opening an MS project
					mProjectApp.FileOpen(projectFile.PhysicalPath, readOnly, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, Msp.PjPoolOpen.pjDoNotOpenPool, mEmpty, mEmpty, mEmpty, mEmpty);

					// Polls until the opened project shows up in the collection; it gives up with
					// an exception if the open did not take effect within MaxInputIdleWaitTime.
					Stopwatch openTimer = Stopwatch.StartNew();
					// Polls every millisecond; the TimeoutException after 10 seconds is caught
					// below, so the method then returns null.
					while (true)
					{
						try
						{
							tempProjects = mProjectApp.Projects;
							if (tempProjects.Count > 0)
							{
								break; // Success.
							}
						}
						catch
						{
						}
						if (openTimer.ElapsedMilliseconds > MaxInputIdleWaitTime)
						{
							throw new TimeoutException("MS Project did not list the opened project in time.");
						}
						Thread.Sleep(1);
					}

					// apply the filter and sorter to the current project view
					SetDefaultView();

					// Need to check count of Projects to prevent Argument Exceptions from being thrown.
					// Noticed the error occurring on fast connections sometimes, may be race condition,
					// but appears to prevent the error from occurring
					while (true)
					{
						try
						{
							if (tempProjects.Count > 0)
							{
								break; // Success.
							}
						}
						catch
						{
						}
					}

					// The active project is checked first because FileOpen normally makes the
					// opened file active; the loop is the fallback.
					if (mProjectApp.ActiveProject != null && mProjectApp.ActiveProject.FullName.ToUpper().Equals(projectFile.PhysicalPath.ToUpper()))
					{
						result = mProjectApp.ActiveProject;
					}
					else
					{
						foreach (Msp.Project tempProject in tempProjects)
						{
							if (tempProject.FullName.ToUpper().Equals(projectFile.PhysicalPath.ToUpper()))
							{
								result = tempProject;
							
								if (mProjectApp.ActiveProject != result)
								{
									result.Activate();
								}
							
								break; // we found what we were looking for
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				OfficeUtils.Nr(result);
				LogManager.Log(ex);
			}
			finally
			{
				// Runs on success and failure alike, so the Projects collection is released on
				// every path that reached it.
				OfficeUtils.Nr(tempProjects);
			}

			return result;
		}

		/// <summary>
		/// property to lazily initialize the default view name
		/// </summary>
		/// <returns></returns>
		private string DefaultView
		{
			get
			{
				if (mDefaultView == null)
				{
					try
					{
						foreach (Msp.View aView in mProjectApp.GlobalViewsSingle)
						{
							try
							{
								if (aView.Screen == DefaultScreen && aView.Type == DefaultItemType)
								{
									mDefaultView = aView.Name;
									break; // success
								}
							}
							catch(Exception ex)
							{
								LogManager.Log(Level.Debug, ex);
							}
						}
					}
					catch (Exception ex)
					{
						LogManager.Log(Level.Debug, ex);
					}
				}

				return mDefaultView ?? DefaultViewName;
			}
		}

		/// <summary>
		/// Version 12 and lower apply the view by name; later versions apply the calendar view
		/// type. Failures are logged and not rethrown, so loading continues.
		/// </summary>
		public void SetDefaultView()
		{
			try
			{
				WaitForInputIdle();
				if (Version <= VersionProject2007)
				{
					mProjectApp.ViewApply(DefaultView, mEmpty, mEmpty);					
				}
				else
				{
					mProjectApp.ViewApplyEx(mEmpty, mEmpty, mEmpty, mEmpty, DefaultViewType);
				}

			}
			catch (Exception ex)
			{
				if (Version <= VersionProject2007)
				{
					LogManager.Log(Level.Error, "MS Project failed to set the default view ({0}): {1}", DefaultView, ex.Message);
				}
				else
				{
					LogManager.Log(Level.Error, "MS Project failed to set the default view ({0}): {1}", Msp.PjViewType.pjCalendarView, ex.Message);
				}
				
			}
		}

		/// <summary>
		/// Compares full paths in upper case, so "C:\Jobs\A1.mpp" matches "c:\jobs\a1.mpp"; returns
		/// null when no loaded project matches.
		/// </summary>
		private Msp.Project GetLoadedProject(FileReference projectFile)
		{
			Msp.Project result = null;

			Msp.Projects tempProjects = mProjectApp.Projects;
			foreach (Msp.Project tempProject in tempProjects)
			{
				if (tempProject.FullName.ToUpper().Equals(projectFile.PhysicalPath.ToUpper()))
				{
					result = tempProject;
					break; // we found what we were looking for
				}
			}
			OfficeUtils.Nr(tempProjects);

			return result;
		}

		#endregion

		#region Dispose

		/// <summary>
		/// call to dispose of the application object
		/// </summary>
		public void Dispose()
		{
			if (mInstance != null)
			{
				try
				{
					if (Visible)
					{
						Visible = false;
					}

					try
					{
						SetApplicationOptions(true);
					}
					catch
					{
						
					}

					try
					{
						SetProjectVisible(false);
					}
					catch
					{
						
					}

					try
					{
						// reset the command bar state back to the standard for MS Project
						mCommandBars["Menu Bar"].Reset();
						foreach (ToolBarController tbc in mToolBarControllers)
						{
							tbc.ResetBar();
							tbc.Dispose();
						}

					}
					catch
					{

					}

					OfficeUtils.Nr(mCommandBars);
					mCommandBars = null;

					try
					{
						WaitForInputIdle();
						mProjectApp.Quit(Msp.PjSaveType.pjDoNotSave);
					}
					catch
					{

					}
				}
				finally
				{
					OfficeUtils.Nr(mProjectApp);
					mProjectApp = null;
					mProjectProcess = null;
					mInstance = null;

					// ***HACK*** Are you an experienced Project Engineer? If not...
					Thread.Sleep(1000);
					// ***END HACK***
				}
			}
		}

		/// <summary>
		/// tests to see if the this object has already been disposed
		/// </summary>
		public static bool IsDisposed
		{
			// Static, so it is also true before the first Instance access; the Visible setter and
			// RestoreProject do nothing in that state.
			get
			{
				return (mInstance == null);
			}
		}

		#endregion

        #region Event handlers

        /// <summary>
        /// Raised by VerifyProjectIsRunning when no Project process is found.
        /// </summary>
        public event EventHandler DisposeRequested;

        #endregion

        #region MsProject Options

        #region ToolBarController

        /// <summary>
        /// Snapshots one command bar's visibility, enabled state, position, size, protection and
        /// row at construction, so ResetBar can put them back after DisableBar changed them.
        /// </summary>
        private class ToolBarController
		{
			private CommandBar mBar;
			private string mName;
			private bool mVisible;
			private bool mEnabled;
			private int mTop;
			private int mLeft;
			private int mHeight;
			private int mWidth;
			private MsoBarProtection mProtection;
			private int mRowIndex;

			public ToolBarController(CommandBar bar)
			{
				mBar = bar;
				mName = bar.Name;
				mVisible = bar.Visible;
				mEnabled = bar.Enabled;
				mTop = bar.Top;
				mLeft = bar.Left;
				mHeight = bar.Height;
				mWidth = bar.Width;
				mProtection = bar.Protection;
				mRowIndex = bar.RowIndex;
			}

			/// <summary>
			/// Menu Bar and System are disabled rather than hidden. Other bars are hidden.
			/// Protection ends as no-customize plus no-change-visible for most bars, no-customize
			/// only for Formatting, and the bar's own protection plus no-change-visible for Task
			/// Pane. On Formatting, buttons 132 and 133 are also hidden. Failures are logged at
			/// debug level and the remaining steps are skipped.
			/// </summary>
			public void DisableBar()
			{
				try
				{
					if (mName == "Menu Bar" || mName == "System")
					{
						mBar.Enabled = false;
					}
					else
					{
						mBar.Visible = false;
					}
					if (mName != "Task Pane")
					{
						try
						{
							mBar.Protection = MsoBarProtection.msoBarNoCustomize;
						}
						catch { }
					}
					if (mName != "Formatting")
					{
						try
						{
							mBar.Protection |= MsoBarProtection.msoBarNoChangeVisible;
						}
						catch { }
					}
					if (mName == "Formatting")
					{
						CommandBarControl barControl = mBar.FindControl(MsoControlType.msoControlButton, 132, mEmpty, mEmpty, mEmpty);
						if (barControl != null)
						{
							barControl.Visible = false;
						}
						barControl = mBar.FindControl(MsoControlType.msoControlButton, 133, mEmpty, mEmpty, mEmpty);
						if (barControl != null)
						{
							barControl.Visible = false;
						}
					}
				}
				catch(Exception ex)
				{
					LogManager.Log(Level.Debug, delegate { return ex.Message + "\nBar " + mName + " is not cooperating.\n" + ex.StackTrace; });
				}
			}

			/// <summary>
			/// Visible, enabled and protection are written only when they differ from the snapshot.
			/// Row and position are always written, and size in its own try since a bar may refuse
			/// it. The two Formatting buttons are found with false for the Visible argument so
			/// hidden controls are included.
			/// </summary>
			public void ResetBar()
			{
				try
				{
					if (mBar.Visible != mVisible)
					{
						mBar.Visible = mVisible;
					}
					if (mBar.Enabled != mEnabled)
					{
						mBar.Enabled = mEnabled;
					}
					if (mBar.Protection != mProtection)
					{
						mBar.Protection = mProtection;
					}

					mBar.RowIndex = mRowIndex;
					mBar.Top = mTop;
					mBar.Left = mLeft;
					try
					{
						mBar.Height = mHeight;
						mBar.Width = mWidth;
					}
					catch { }
					if (mName == "Formatting")
					{
						CommandBarControl barControl = mBar.FindControl(MsoControlType.msoControlButton, 132, mEmpty, false, mEmpty);
						if (barControl != null)
						{
							barControl.Visible = true;
						}
						barControl = mBar.FindControl(MsoControlType.msoControlButton, 133, mEmpty, false, mEmpty);
						if (barControl != null)
						{
							barControl.Visible = true;
						}
					}
				}
				catch(Exception ex)
				{
					LogManager.Log(Level.Debug, delegate { return ex.Message + "\nBar " + mName + " is not cooperating.\n" + ex.StackTrace; });
				}
			}

			/// <summary>
			/// After this call the controller holds no bar, so ResetBar must come first, as Dispose
			/// does.
			/// </summary>
			protected internal void Dispose()
			{
				OfficeUtils.Nr(mBar);
				mBar = null;
			}
		}
		#endregion

		#endregion
	}
}
