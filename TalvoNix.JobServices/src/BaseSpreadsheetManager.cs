using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalvoNix.NetworkServices.Common;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using System.Windows.Forms;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices.GUI;
using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Abstract base class for creating spreadsheet integration packages.
	/// This class provides a skeleton for the code needed to implement an
	/// integrating package such Excel or OpenOffice.
	/// This class supports the Template Method Pattern and the Abstract Factory
	/// pattern as both are relevant.
	/// Template Method Pattern: This class exposes one or more template methods
	/// that define skeletal algorithms that provide the foundation of spreadsheet code
	/// that an integrating spreadsheet package will use.  It is expected that
	/// all protected methods with the modifier abstract will be implemented
	/// with vendor specific code, such as Excel or OpenOffice.
	/// By exposing these interfaces here, they can be members of interfaces
	/// using generics rather than Excel specific types.
	/// Abstract Factory Pattern: As the base adapter class contains references to
	/// several key classes, these referencess can be replaced by generated subclasses.
	/// By doing this, complicated problems of bugs in releases of Excel can be
	/// addressed without affecting other integrators. 
	/// </summary>
	/// <typeparam name="T">
	/// Specify the type of the documents handled by the package.
	/// For Excel, this will be Workbook.  For OpenOffice.org, for example.
	/// this might be Document.
	/// </typeparam>
	public abstract class BaseSpreadsheetManager<T> : ISpreadsheetLinkIntegrator
		where T : class
	{
		public abstract event ExcelUpdatedEventHandler ExcelUpdated;

		public const string PreferenceNameDeleteLinkToExcel = "ConfirmDeleteLinkedObject";

		#region "Structures"

		/// <summary>
		/// Since only one job can be modified by a user at one time, so do not even consider multi-threaded here
		/// </summary>
		delegate bool UpdateLinkedBusinessObjectHandler(Job job, ExcelLink excelLink, string excelValue);

		#endregion
		#region "Variables"

		protected HashSet<string> mWorkbookHasBeenViewedJobs = new HashSet<string>();

		protected ArrayList mGuiHelpers = new ArrayList();
		protected HashSet<Job> mVisibleWorkbooksByJob = new HashSet<Job>();

		private UpdateLinkedBusinessObjectHandler mUpdateLinkedBusinessObjectHandler;

		/// <summary>
		/// If workbook is being accessed when the EmergencyShutdown method executes,
		/// this variable will get a message from the method to stop
		/// saving workbook information back to TimberLine because the
		/// workbook may be corrupted or causing errors, due to its becoming
		/// unable to accept proper commands.
		/// </summary>
		protected bool mStopProcessing = false;
		protected bool mSaveInvoked = false;

		#endregion
		#region "Abstract properties and methods"

		/// <summary>
		/// Call the underlying data-structure to check whether the job's workbook is
		/// currently visible.
		/// </summary>
		protected abstract bool IsWindowVisible(Job job);

		/// <summary>
		/// Call the underlying data-structure to set the visibility of the
		/// job's workbook window.
		/// </summary>
		protected abstract bool SetWindowVisible(Job job, bool visible);

		public abstract bool IsSafeToHideOrAccess { get; }

		public abstract void ShutDownInstance();

		public abstract bool IsWorkbookReadOnly(Job job);

		public abstract string GetActiveCellName(Job job);

		public abstract List<CellInfo> GetWorkbookCellNames(Job job);

		public abstract void OpenDefineNameCellDialog(Job job);

		/// <summary>
		/// Returns a string that uniquely identifies the spreadsheet application.
		/// </summary>
		protected abstract string SpreadsheetProductID { get; }

		/// <summary>
		/// Return whether the spreadsheet application has been installed.
		/// </summary>
		protected abstract bool IsApplicationInstalled { get; }

		/// <summary>
		/// Returns a boolean value indicating whether a spreadsheet application instance is already active.
		/// </summary>
		protected abstract bool InstanceExists { get; }

		/// <summary>
		/// Create a running instance of the application associated with the package and
		/// try to bind it with this object, so that its existence can be tracked.
		/// </summary>
		/// <returns>
		/// Returns a boolean value indicating whether the application was created and attached
		/// to the spreadsheet's manager object.
		/// </returns>
		protected abstract bool CreateApplicationInstance();

		/// <summary>
		/// Switch activation to the TalvoNix.
		/// Some specific design must be implemented in the application layer
		/// in order to get this to work properly.
		/// </summary>
		protected abstract void ActivateBidBuild(Form mainDialog);

		/// <summary>
		/// Load a workbook window that the user can see and interact with.
		/// </summary>
		protected abstract void ActivateWorkbook(T workbook);

		/// <summary>
		/// Runs after bringing a workbook window into view.
		/// </summary>
		protected abstract void AfterMakeWorkbookVisible(T workbook);

		/// <summary>
		/// Return the workbook associated with the job, if it exists, or null otherwise.
		/// </summary>
		protected abstract T GetWorkbook(Job job);

		/// <summary>
		/// Open the passed file path, and return it.
		/// </summary>
		protected abstract T OpenWorkbookFile(Job job, string filePath, bool isReadOnly);

		/// <summary>
		/// Run this first, before opening any Excel workbook
		/// </summary>
		protected abstract void BeforeOpenWorkbook();

		/// <summary>
		/// This method executes at the end of OpenWorkbook, after
		/// the workbook file has been opened.
		/// </summary>
		protected abstract void AfterOpenWorkbook(T workbook);

		/// <summary>
		/// Close the workbook and release the document object, but should not call
		/// any of the methods that unlock, GUI helpers, security.
		/// Instead, the <seealso cref="AfterJobWorkbookClosed"/> method will
		/// execute after.
		/// </summary>
		protected abstract void CloseWorkbookFile(Job job, bool fireWorkbookActivated);

		/// <summary>
		/// Run these actions after exiting from the show or close workbook routine,
		/// but within the scope of before either CloseWorkbook returns.
		/// </summary>
		protected abstract bool AfterJobWorkbookClosed(Job job);

		protected abstract bool IsWorkbookEditableAndVisible(Job job);
		
		protected abstract bool IsWorkbookDirty(Job job);

		protected abstract void SaveWorkbook(Job job);

		/// <summary>
		/// Prompts the user for a file save if the workbook does not exist on disk,
		/// and then hides the workbook from the user's view, without releasing the
		/// spreadsheet object.
		/// </summary>
		/// <param name="saveDialogParent">
		/// A dialog (Form in terms of the UserInterface.dll) that the user can
		/// use to acknowledge a save prompt.  Can be null, in which case it will
		/// not be visible in the Windows taskbar.
		/// </param>
		protected abstract bool SaveBeforeHiding(Form saveDialogParent);

		protected abstract string GetCellValue(Job job, string cellName);

		protected abstract void SetCellValue(Job job, string cellName, object newValue);

		protected abstract void RaiseApplicationUpdated(Job job);

		protected abstract string GetRangeCellName(Job job, string cellName, bool throwException);

		protected abstract bool ValidateExcelCellName(Job job, string excelCellName);

		protected abstract bool ValidateExcelCellName(T workbook, string excelCellName);

		protected abstract void SetActiveCell(Job job, string cellName);

		protected abstract void HandleAllJobsClosing(object sender, EventArgs e);

		protected abstract void HandleAllJobsClosingFailed(object sender, EventArgs e);

		#endregion
		#region "Initialization"

		protected BaseSpreadsheetManager()
		{
		}

		public void Initialize()
		{
			// The spreadsheet provider is registered before the licence and installation checks.
			// When those checks fail, the manager stays registered but stops processing, and no
			// event handlers are subscribed.
			try
			{
				// link the instance to the JobFactory
				JobFactory.GetFactory().SpreadsheetProvider =
					new SpreadsheetIntegrator(this.SpreadsheetProductID, this);

				// check for all required information and make sure everything is in place
				if (!SecurityManager.Instance.HasModule(ModuleFlags.SpreadsheetLink) || !IsApplicationInstalled)
				{
					mStopProcessing = true;
					return;
				}

				SubscribeCommonEventHandlers();
			}
			catch (Exception exc)
			{
				EmergencyShutdown(exc);
			}
		}

		#endregion
		#region "Visibility management"
		/// <summary>
		/// Create an instance of the worksheet application associated with the manager
		/// Then, create a workbook and display it.
		/// </summary>
		/// <returns>true if the instance was created</returns>
		private bool CreateInstance(Job job)
		{
			if (!CreateApplicationInstance())
				return false;

			OpenWorkbook(job, false);
			MakeWorkbookVisible(job);
			mWorkbookHasBeenViewedJobs.Add(job.Code);

			return true;
		}

		/// <summary>
		/// Bring the workbook associated with the job to view.
		/// </summary>
		protected void MakeWorkbookVisible(Job job)
		{
			if (!InstanceExists)
				return;

			T workbook = this.GetWorkbook(job);
			if (workbook == null)
				return;

			// A licence is checked out only when the workbook is being made visible, not when it
			// is already shown. Without a licence the workbook stays hidden and
			// AfterMakeWorkbookVisible is skipped.
			if (!IsVisible(job))
			{
				string messages;
				if (!SecurityManager.Instance.CheckOut(out messages, ModuleFlags.SpreadsheetLink))
				{
					UserInterface.ErrorHandler.Instance.ShowError(UIContent.Attention,
						UIContent.LicenseNotAvailableForm,
						messages);

					return;
				}

				SetVisible(job, true);
			}

			AfterMakeWorkbookVisible(workbook);
		}

		/// <summary>
		/// Return whether it is safe to hide or access the spreadsheet object,
		/// based on running checks manually.
		/// </summary>
		public bool WorkbookAccessible
		{
			get
			{
				return !mStopProcessing;
			}
		}

		/// <summary>
		/// Return whether the job's corresponding workbook is visible to the user.
		/// </summary>
		public bool IsVisible(Job job)
		{
			// Both the tracked set and the actual window must agree. A window the user closed
			// outside this class therefore counts as hidden even while the job is still in the
			// set.
			return mVisibleWorkbooksByJob.Contains(job) && IsWindowVisible(job);
		}

		/// <summary>
		/// Sets the visible property for the job's corresponding workbook.
		/// </summary>
		public void SetVisible(Job job, bool visible)
		{
			// The tracked set changes only when the window call succeeds. Removing the job before
			// a conditional add keeps the set free of duplicates and of stale entries.
			if (SetWindowVisible(job, visible))
			{
				mVisibleWorkbooksByJob.Remove(job);
				if (visible)
					mVisibleWorkbooksByJob.Add(job);
			}
		}

		public bool IsAnyWorkbookVisible
		{
			get
			{
				return mVisibleWorkbooksByJob.Any();
			}
		}

		public bool IsCreatingNewJob { get; set; }

		public void HandleCloseAllDialogs(object sender, CloseAllDialogsEventArgs e)
		{
			// there are no more bid buildonly. If all instances are closed, can release excel instance
			if (e.JobCode == null && InstanceExists)
			{
				ShutDownInstance();
				
				if (InstanceExists)
					e.CanBeClosed = false;
			}
		}

		/// <summary>
		/// Copies the job's TalvoNix Excel template to a proper location and saves it to the job.
		/// </summary>
		protected void CreateJobWorkbook(Job job, bool readOnly)
		{
			// New job workbooks are always copied from the library job's workbook, whatever the
			// readOnly argument says.
			CopyWorkbookCommon("HDLibrary", job);
		}

		private void HandleJobSavedGUI(Job job)
		{
			if (mStopProcessing)
				return;

			try
			{
				SaveWorkbook(job);
			}
			catch (Exception e)
			{
				EmergencyShutdown(e); // this function also closes down excel where the error is
			}
		}

		/// <summary>
		/// Handles the event for a user closing a job.
		/// </summary>
		protected void HandleJobClosingGUI(Job job)
		{
			if (mStopProcessing)
				return;

			try
			{
				CloseWorkbook(job, true, true);
			}
			catch (Exception e)
			{
				EmergencyShutdown(e); // this function also closes down excel where the error is
			}
		}

		private void HandleJobIsDirty(JobIsDirtyEventArgs args)
		{
			if (mStopProcessing)
				return;

			// Only on the GUI thread can the spreadsheet itself be asked whether it is dirty. From
			// another thread, any job whose workbook has been viewed is reported dirty to be safe.
			if (!GuiThreadInvoker.InvokeRequired)
			{
				try
				{
					// The dirty flag is only ever raised here, never cleared, so other handlers of
					// the same event can still mark the job dirty.
					if (IsWorkbookDirty(args.Job))
						args.IsDirty = true;
				}
				catch (Exception e)
				{
					EmergencyShutdown(e); // this function also closes down excel where the error is
				}
			}
			else if (mWorkbookHasBeenViewedJobs.Contains(args.Job.Code))
				args.IsDirty = true;
		}

		#endregion
		#region "Linking and logic"

		/// <summary>
		/// Link a field in a bidbuild item to an underlying spreadsheet through the excel cell name, without
		/// raising an update to the user.
		/// </summary>
		public void  LinkToExcel(Form mainDialog, BusinessObject businessObject, string fieldName, bool pushToExcel,
			bool prorate, string excelCellName)
		{
			// An empty or null cell name is ignored silently, as is a field whose column does not
			// allow linking.
			if (excelCellName == null || excelCellName.Equals(""))
				return;

			ColumnInfo excelColumn = businessObject.Factory.GetColumnInfo(fieldName);

			if (excelColumn == null || !excelColumn.IsExcelLinkingAllowed)
				return;

			// Visibility is captured before anything else touches the workbook. A push writes
			// straight to the cell only when the workbook was already editable and visible;
			// otherwise the user is told the sheet was not updated.
			bool wasExcelVisible = this.IsWorkbookEditableAndVisible(businessObject.JobAttachedTo);

			if (!ValidateExcelCellName(businessObject.JobAttachedTo, excelCellName))
				return;

			try
			{
				// check whether the name exists in excel
				this.GetRangeCellName(businessObject.JobAttachedTo, excelCellName, true);
			}
			catch (CellNameNotFoundException e)
			{
				ErrorHandler.Instance.ShowMessage(e.Message);

				return;
			}

			// cache the current excel value
			string cachedExcelValue = this.GetCellValue(businessObject.JobAttachedTo, excelCellName);

			ExcelLink excelLink = BusinessObjectFactory.RequestWork(businessObject.JobAttachedTo,
				ExcelLinkFactory.GetFactory(), "CreateExcelLink", true, businessObject.JobAttachedTo,
				businessObject.Factory.GetType().FullName, fieldName, businessObject.UID,
				pushToExcel, prorate, excelCellName, true, cachedExcelValue, false) as ExcelLink;

			if (excelLink == null)
				return;

			if (pushToExcel)
			{
				if (wasExcelVisible)
				{
					// do not need raise excel updated event
					this.SetCellValue(businessObject.JobAttachedTo, excelCellName, excelLink.GetLinkedBusinessObjectValue());
				}
				else
					BubbleHelp.Show("NeverDisplayBubbleHelpForExcelWorkbookNotUpdated",
						UIContent.ExcelWorkbookNotUpdated, mainDialog?.ActiveMdiChild ?? mainDialog);
			}
			else
			{
				// initialized value from businessObject, to ensure that value displayed is in current view mode and in inches
				businessObject.GetColumnValue(fieldName);

				// Validation messages are held back while the update runs and shown together once
				// it ends. The suppress and display calls must stay paired.
				BusinessObjectFactory.SuppressColumnChangeValidationDisplay();
				this.UpdateLinkedBusinessObject(businessObject.JobAttachedTo, excelLink, cachedExcelValue);
				BusinessObjectFactory.DisplayColumnChangeValidationResult();
			}
		}

		public ExcelLink GetFieldLink(BusinessObject businessObject, string fieldName)
		{
			return GetFieldLink(businessObject.JobAttachedTo, businessObject.UID, fieldName);
		}

		internal ExcelLink GetFieldLink(Job job, Guid businessObjectUid, string fieldName)
		{
			return ExcelLinkFactory.GetFactory().GetExcelLink(job, businessObjectUid, fieldName);
		}

		#endregion
		#region "GUI"

		public void RegisterGuiHelper(ExcelGuiHelper guiHelper)
		{
			mGuiHelpers.Add(guiHelper);
		}

		public void UnregisterGuiHelper(ExcelGuiHelper guiHelper)
		{
			if (mGuiHelpers.Contains(guiHelper))
				mGuiHelpers.Remove(guiHelper);
		}
		
		/// <summary>
		/// Set the control focus the cell associated with the bidbuild field.
		/// </summary>
		public void SetFocusToCell(Form mainDialog, BusinessObject businessObject, string fieldName)
		{
			ExcelLink excelLink = GetFieldLink(businessObject, fieldName);
			if (excelLink == null)
				return;

			Form parentDialog = mainDialog.ActiveMdiChild ?? mainDialog;
			ShowWorkbook(mainDialog, businessObject.JobAttachedTo);

			if (this.ValidateExcelCellName(businessObject.JobAttachedTo, excelLink.ExcelCellName))
			{
				// link the workbook and cell name
				try
				{
					// The CellNameExists flag is updated only when it disagrees with the result
					// just checked, which avoids needless property work requests.
					if (!excelLink.CellNameExists)
						BusinessObjectFactory.RequestWorkOnProperty(excelLink.JobAttachedTo, excelLink, "CellNameExists", true, true);

					this.SetActiveCell(businessObject.JobAttachedTo, excelLink.ExcelCellName);
				}
				catch (CellNameNotFoundException e)
				{
					// respond to RequestWork exception
					ErrorHandler.Instance.ShowMessage(e.Message);
				}
			}
			else
			{
				if (excelLink.CellNameExists)
					BusinessObjectFactory.RequestWorkOnProperty(excelLink.JobAttachedTo, excelLink, "CellNameExists", true, false);

				// The dialog is activated later on the GUI thread, after the spreadsheet has
				// finished taking focus.
				GuiThreadInvoker.BeginInvoke(new EventHandler(ActivateForm), parentDialog, null);
			}
		}

		private void ActivateForm(object sender, EventArgs e)
		{
			Form form = sender as Form;

			if (form != null && !form.IsDisposed && form.Visible)
			{
				form.Activate();
				// must activate twice for window manager to have an effect
				form.Activate();
			}
		}

		/// <summary>
		/// Returns whether a workbook exists for the passed job.
		/// </summary>
		public bool WorkbookExists(string job)
		{
			return GetExistingExcelFileName(job) != null;
		}

		public string GetExcelFileNameNoPath(string jobCode, string extension)
		{
			return jobCode.Trim() + extension;
		}

		public string GetExistingExcelFileNameNoPath(string jobCode)
		{
			string fileName = null;

			// Extensions are tried in the order the configuration gives them, and the first file
			// found wins. Null means no job workbook exists under any extension.
			foreach (string extension in DatabaseServer.FileExtensionsJobWorkbook)
			{
				string testFileName = GetExcelFileNameNoPath(jobCode, extension);

				if (BusinessObjectFactory.JobFileExists(jobCode, testFileName))
				{
					fileName = testFileName;

					break;
				}
			}

			return fileName;
		}

		public string GetExistingExcelFileName(string jobCode)
		{
			string fileName = GetExistingExcelFileNameNoPath(jobCode);
			if (fileName != null)
				return GetJobFolder(jobCode) + fileName;

			return null;
		}

		public string GetExcelFileName(string jobCode, string extension)
		{
			return GetJobFolder(jobCode) + GetExcelFileNameNoPath(jobCode, extension);
		}

		private string GetJobFolder(string jobCode)
		{
			Job job = JobFactory.GetFactory().GetJob(jobCode);

			// Temporary jobs keep their workbooks in a separate temp-database subfolder. A job
			// code with no loaded job gets the normal folder.
			if (job != null && job.IsTempJob)
				return AppConfiguration.Instance.InstallPath + "Jobs\\" + DatabaseServer.FolderNameTempDatabases
					+ "\\" + jobCode.Trim() + "\\";
			else
				return AppConfiguration.Instance.InstallPath + "Jobs\\" + jobCode.Trim() + "\\";
		}

		/// <summary>
		/// Respond to this action to show the selection register (BidBuild dialog)
		/// with proper tracking of when excel is to be shown.
		/// </summary>
		/// <param name="parentDialog">The dialog the user is currently using</param>
		/// <param name="linkToBusinessObjects">A collection of business objects that this action should trigger (apply).</param>
		/// <param name="isPushOnly">The user is being limited to set a push link, so it doesn't make any sense to show the checkboxes with which you would choose pull</param>
		public void ShowSelectionRegister(Form parentDialog, IEnumerable<BusinessObject> linkToBusinessObjects, IEnumerable<string> linkToFieldNames, bool isPushOnly, bool prorate)
		{
			// At least one business object is required, because First() throws on an empty
			// collection. All objects are assumed to belong to the same job.
			Job job = linkToBusinessObjects.First().JobAttachedTo;

			try
			{
				// there is no reason to close excel before showing the prompt
				bool isVisibleBeforeShow = IsVisible(job);
				ShowWorkbook(parentDialog, job);

				ExcelLinkDialog.ShowInstance(parentDialog.Handle, isVisibleBeforeShow, linkToBusinessObjects, linkToFieldNames, isPushOnly, prorate);

				// Excel must remain visible for the workbook to be able to bring spreadsheet focus to the cell of interest.
			}
			catch (Exception e)
			{
				// excel may be opened hidden, must close it
				CloseWorkbook(job, false, true);
				LogManager.Log(Level.JobServices, e.Message);
				// do not raise exception, allow other operations to continue normally
				ErrorHandler.Instance.ShowError(UIContent.Error,
					UIContent.ExcelIntegratorErrorExcelNotInitialized, string.Empty);
			}
		}

		public bool RespondToSelectionRegister(IntPtr mainDialogHwnd, bool setLink, bool wasExcelVisible,
			IEnumerable<BusinessObject> linkToBusinessObjects,
			IEnumerable<string> linkToColumnNames, bool pushToExcel, bool prorate)
		{
			Form parentDialog = Control.FromHandle(mainDialogHwnd) as Form;

			// handle the link
			if (setLink)
			{
				try
				{
					foreach (BusinessObject businessObject in linkToBusinessObjects)
						foreach (string columnName in linkToColumnNames)
							LinkToExcel(parentDialog, businessObject, columnName, pushToExcel, prorate, GetActiveCellName(businessObject.JobAttachedTo));
				}
				catch (BusinessObjectAlreadyExistsException excep)
				{
					ErrorHandler.Instance.ShowError(excep.Message, "");
				}
			}

			// make excel invisible if it was previously invisible
			if (!wasExcelVisible)
				SaveBeforeHiding(DialogManager.Instance.GetMainDialog(
					linkToBusinessObjects.First().JobAttachedTo));

			// bring main dialog to foreground
			if (parentDialog != null)
				ActivateBidBuild(parentDialog);

			return true;
		}

		#endregion
		#region "Files and processing"

		private bool IsViewModeAcceptable(Control controlForBubbleHelp)
		{
			// do not update tables until user selects inches, excel tables are not in inches
			if (BusinessObjectFactory.CurrentViewMode != UnitOfMeasureViewMode.Normal)
			{
				BubbleHelp.Show("NeverDisplayBubbleHelpForExcelWorkbookBlocked",
					UIContent.UnitOfMeasureWorkbook, controlForBubbleHelp);
				return false;
			}

			return true;
		}

		protected string GetLockKey(Job job)
		{
			// The lock key is job specific, for example job code "J1" gives "JobWorkbookJ1".
			// Opening and closing must use the same key.
			return "JobWorkbook" + job.Code;
		}

		/// <summary>
		/// Open the workbook corresponding to the job.
		/// </summary>
		/// <param name="job">The job whose corresponding workbook is to be opened.</param>
		public bool ShowWorkbook(Job job, bool readOnly)
		{
			return this.OpenWorkbook(job, readOnly) != null;
		}

		/// <summary>
		/// Create an instance of the worksheet application associated with the manager
		/// Then, create a workbook and display it.
		/// </summary>
		public void ShowWorkbook(Form mainDialog, Job job)
		{
			if (mStopProcessing)
				return;

			if (!IsViewModeAcceptable(mainDialog))
				return;

			try
			{
				string message;
				if (SecurityManager.Instance.CheckOut(out message, ModuleFlags.SpreadsheetLink))
				{
					CreateInstance(job);
				}
				else
				{
					ErrorHandler.Instance.ShowError(UIContent.Attention,
						UIContent.LicenseNotAvailableForm, message);
				}
			}
			catch (Exception e)
			{
				EmergencyShutdown(e); // this function also closes down excel where the error is
			}
		}

		protected T OpenWorkbook(Job job, bool readOnly)
		{
			if (mStopProcessing || job.IsDeleted || !JobFactory.GetFactory().IsLoaded(job.Code))
				return null;

			// Off the GUI thread the open is queued on the GUI thread and null is returned at
			// once. Callers such as ShowWorkbook(Job, bool) therefore report false even though the
			// workbook may open shortly after.
			if (GuiThreadInvoker.InvokeRequired)
			{
				GuiThreadInvoker.BeginInvoke(new Func<Job, bool, T>(this.OpenWorkbook), job, readOnly);
				return null;
			}

			T workbook = default(T);
			
			try
			{
				// The dirty flag is read before any close. When it is set, an already open
				// workbook is discarded and the file is downloaded again, so the sheet reflects
				// the stored copy.
				bool isDirty = BusinessObjectFactory.IsWorkbookDirty(job.Code);

				// A writable open first takes the per-job task lock. If another user holds it, the
				// message names the holders and the open falls back to read-only rather than
				// failing.
				if (!readOnly)
				{
					string lockedUsers = BusinessObjectFactory.RequestTaskLock(GetLockKey(job));

					if (lockedUsers != null)
					{
						ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.WorkbookInUse,
							string.Format(UIContent.WorkbookIsEditedByAnotherUser, lockedUsers, job.Code));
						readOnly = true;
					}
					else if (IsWorkbookReadOnly(job))
					{
						CloseWorkbook(job, false, false);
						workbook = null;
					}
				}

				workbook = GetWorkbook(job);
				
				if (workbook != null)
				{
					if (isDirty)
					{
						CloseWorkbook(job, false, false);
						workbook = null;
					}
					else if (IsVisible(job))
						ActivateWorkbook(workbook);
				}

				// A workbook is opened from file only when none is open and an application
				// instance can be created. BeforeOpenWorkbook must run before the file opens, and
				// AfterOpenWorkbook after it.
				if ((workbook == null) && CreateApplicationInstance())
				{
					// Enforce runs first:
					// Newly opened Excel workbook will have its screen updating disabled,
					// and anything else that may cause Excel interoperation.
					BeforeOpenWorkbook();

					string datedFileName = GetExistingExcelFileNameNoPath(job.Code);

					// The file is downloaded when it exists but is marked dirty. When no file
					// exists at all, a new workbook is created from the template.
					if (isDirty || datedFileName == null)
					{
						if (datedFileName != null)
							BusinessObjectFactory.DownloadJobFile(job.Code, datedFileName);
						else
							CreateJobWorkbook(job, readOnly);
					}

					string excelFileName = GetExistingExcelFileName(job.Code);

					if (!System.IO.File.Exists(excelFileName))
					{
						// SN-V2-03258 - do not show files already deleted by the DMSC server
						ErrorHandler.Instance.ShowError(string.Format(UIContent.SpreadsheetManagerWorkbookNotFoundError,
							job.ReadableCode), null);
						LogManager.Log(Level.JobServices, new Exception("Unable to find the workbook for job " + job.ReadableCode));
					}
					else
					{
						workbook = OpenWorkbookFile(job, excelFileName, readOnly);
					}
					
					// Runs second: 
					// Enforce rules like displaying sheet alphebetically.
					AfterOpenWorkbook(workbook);
				}
			}
			catch (Exception e)
			{
				EmergencyShutdown(e); // this function also closes down excel where the error is
			}

			return workbook;
		}

		protected void CloseWorkbook(Job job, bool fireWorkbookActivated, bool unlock)
		{
			// Exceptions from closing the file are logged and swallowed rather than passed on to
			// EmergencyShutdown.
			try
			{
				// this will close the workbook without saving it
				CloseWorkbookFile(job, fireWorkbookActivated);
			}
			catch (Exception e)
			{
				LogManager.Log(e);
			}

			// we're done here anyway, no matter the exceptions
			finally
			{
				if (unlock)
					BusinessObjectFactory.UnlockTask(GetLockKey(job));

				ExcelLinkDialog.HideInstance(job.Code);

				mWorkbookHasBeenViewedJobs.Remove(job.Code);

				// The licence is checked in and the visible flag cleared only when the
				// implementation reports the close was completed.
				if (AfterJobWorkbookClosed(job))
				{
					SecurityManager.Instance.CheckIn(ModuleFlags.SpreadsheetLink);
					SetVisible(job, false);
				}
			}
		}

		/// <summary>
		/// Save from the spreadsheet.
		/// Marshal to the gui.
		/// </summary>
		public void SaveFromSpreadsheet()
		{
			// This flag drops repeat save requests while one is queued. It is cleared only after
			// SaveViaGUI returns, so an exception there leaves later spreadsheet saves ignored.
			if (mSaveInvoked)
				return;

			mSaveInvoked = true;
			GuiThreadInvoker.BeginInvoke(new MethodInvoker(this.SaveJob));
		}

		/// <summary>
		/// Only called from save from spreadsheet.
		/// </summary>
		private void SaveJob()
		{
			((TalvoNix.JobServices.GUI.IMainDialog)GuiThreadInvoker.ActiveMainDialog).SaveViaGUI(false);
			mSaveInvoked = false;
		}

		/// <summary>
		/// Opens the workbook regardless if it's newer and check wether excelcellnames contained within cellnames exist, if not an array of cell names that do not exist in the workbook is returned
		/// </summary>
		private string[] ValidateExcelCellNames(Job job, string[] cellNames)
		{
			ArrayList cellNamesDoNotExist = new ArrayList();

			// The workbook is opened read-only so validation takes no task lock. If the open
			// fails, an empty array is returned and no links are deleted.
			T workbook = OpenWorkbook(job, true);

			if (workbook != null)
			{
				foreach (string cellName in cellNames)
				{
					try
					{
						if (!ValidateExcelCellName(workbook, cellName))
							cellNamesDoNotExist.Add(cellName);
					}
					catch
					{
						cellNamesDoNotExist.Add(cellName);
					}
				}
			}
			return (string[])cellNamesDoNotExist.ToArray(typeof(string));
		}

		public void SynchLinks(Job job)
		{
			// Whether a workbook was already open is recorded so that only a workbook opened here
			// gets closed again.
			bool wasExcelVisible = GetWorkbook(job) != null;

			string[] cachedLinkCellNames = (string[])ExcelLinkFactory.GetFactory().GetCachedKeys(job,
				ExcelLinkFactory.ExcelCellFieldName).ToArray(typeof(string));
			string[] cellNamesDoNotExist = ValidateExcelCellNames(job, cachedLinkCellNames);

			ExcelLinkFactory.GetFactory().DeleteLinks(job, cellNamesDoNotExist);

			if (!wasExcelVisible)
				CloseWorkbook(job, false, true);
		}

		public void UpdateExcelFromTalvoNix(Job job)
		{
			ArrayList excelLinks = ExcelLinkFactory.GetFactory().GetBusinessObjects(job);

			Dictionary<string, List<ExcelLink>> excelLinkDictionary = new Dictionary<string, List<ExcelLink>>();
			List<string> excelCellNames = new List<string>();
						
			List<ExcelLink> excelLinksList = null;

			// Links are grouped by cell name so each cell is validated and written once, even when
			// several fields share it. The list keeps the order in which names are first seen.
			foreach (ExcelLink excelLink in excelLinks)
			{
				if (excelLink.IsPushToExcel)
				{
					string key = excelLink.ExcelCellName;
					if (!excelLinkDictionary.TryGetValue(key, out excelLinksList))
					{
						excelLinksList = new List<ExcelLink>();

						excelLinkDictionary.Add(key, excelLinksList);
						excelCellNames.Add(key);
					}

					excelLinksList.Add(excelLink);
				}
			}

			// 2005.05.20: exit here before we open the workbook if there are no links to push
			if (excelCellNames.Count == 0)
				return;

			bool wasExcelVisible = GetWorkbook(job) != null;

			// The workbook is opened writable. If that fails, or the open is queued for the GUI
			// thread, nothing is pushed.
			if (!ShowWorkbook(job, false))
				return;

			List<string> excelNotUpdatedCellNames = new List<string>();

			Object excelValue;
			bool isCellValid;
			try
			{
				ProgressBarDialog.Instance.Init(excelCellNames.Count,
					string.Format(UIContent.ExcelManagerProgressUpdateExcelTitle, job.ReadableCode));
				foreach (string excelCellName in excelCellNames)
				{
					ProgressBarDialog.Instance.Step(
						string.Format(UIContent.ExcelManagerProgressUpdateExcelStepRefresh, excelCellName.ToString()));

					// find the value in the excel sheet
					isCellValid = ValidateExcelCellName(job, excelCellName.ToString());
					excelLinksList = excelLinkDictionary[excelCellName];

					ExcelLink excelLink = null;

					// Backwards order is important because 
					// controls on this trip may be disposed.
					for (int index = excelLinksList.Count - 1; index > -1; index--)
					{
						excelLink = excelLinksList[index];
						// The stored cell-existence flag is brought into line with the current
						// check before any value is written.
						if (excelLink.CellNameExists != isCellValid)
							BusinessObjectFactory.RequestWorkOnProperty(excelLink.JobAttachedTo, excelLink, "CellNameExists", false, isCellValid);

						if (isCellValid && excelLink.GetLinkedBusinessObject() != null)
						{
							try
							{
								excelValue = excelLink.GetLinkedBusinessObjectValue();
								// When several links share a cell, each writes in turn and the
								// lowest index writes last, so its value is the one that remains.
								// A failed write is logged and its cell name is listed for the
								// user.
								SetCellValue(job, excelCellName, excelValue);
							}
							catch (Exception exc)
							{
								LogManager.Log(Level.Error, exc);

								excelNotUpdatedCellNames.Add(excelCellName);
							}
						}
					}
				}
			}
			finally
			{
				ProgressBarDialog.Instance.WorkCompleted();

				//Data from BOC is always pulled in inches, so there is no need to convert back to metric.

				if (!wasExcelVisible)
				{
					job.Save();
					this.CloseWorkbook(job, false, true);
				}

				if (excelNotUpdatedCellNames.Count > 0 && UIHelper.IsUserInteractionAllowed)
					ErrorHandler.Instance.ShowError(UIContent.ExcelManagerErrorUpdateExcel,
						string.Join(Environment.NewLine, excelNotUpdatedCellNames.ToArray()));
			}

			// Listeners are told of the update after the finally block, so this happens only when
			// the loop did not throw. Errors from listeners are reported and not rethrown.
			try
			{
				RaiseApplicationUpdated(job);
			}
			catch (Exception exc)
			{
				LogManager.Log(exc);
				ErrorHandler.Instance.HandleException(exc);
			}
		}

		public void UpdateTalvoNixFromExcel(Job job)
		{
			ArrayList excelLinks = ExcelLinkFactory.GetFactory().GetBusinessObjects(job);

			Dictionary<string, List<ExcelLink>> excelLinkDictionary = new Dictionary<string, List<ExcelLink>>();
			List<string> excelCellNames = new List<string>();

			List<ExcelLink> excelLinksList = null;

			// 2005.05.20: add all of the excel link items that are to be processed into a dictionary with key being the cell name
			//  this way, we won't have to do more than one execution on any cell name
			foreach (ExcelLink excelLink in excelLinks)
			{
				if (!excelLink.IsPushToExcel)
				{
					string key = excelLink.ExcelCellName;
					if (!excelLinkDictionary.TryGetValue(key, out excelLinksList))
					{
						excelLinksList = new List<ExcelLink>();

						excelLinkDictionary.Add(key, excelLinksList);
						excelCellNames.Add(key);
					}

					excelLinksList.Add(excelLink);
				}
			}

			// exit here before we open the workbook if there are no links to pull
			if (excelCellNames.Count == 0)
				return;

			// 2005.05.20: now loop through those items
			//  we'll do the validation, excel look-up, and setting of the Excel value once and then go through as need to context
			bool isCellValid;
			string excelValue = null;

			bool excelWasClosed = true;

			try
			{
				excelWasClosed = GetWorkbook(job) == null;

				// The pull opens the workbook read-only, so no task lock is taken, yet
				// CloseWorkbook below still unlocks the task.
				if (excelWasClosed)
					ShowWorkbook(job, true);

				// The extra step is for the recalculation step shown in the finally block, so the
				// bar reaches its end.
				ProgressBarDialog.Instance.Init(excelCellNames.Count + 1,
				string.Format(UIContent.ExcelManagerProgressUpdateHDTitle, job.ReadableCode));

				BusinessObjectFactory.SuppressColumnChangeValidationDisplay();
				// The updating-from-links flag is raised while values are pulled and is always
				// lowered in the finally block.
				BusinessObjectManager.Instance.IsUpdatingJobFromLinks = true;

				foreach (string excelCellName in excelCellNames)
				{
					ProgressBarDialog.Instance.Step(
						string.Format(UIContent.ExcelManagerProgressUpdateHDStepRefresh, excelCellName.ToString()));

					// find the value in the excel sheet
					isCellValid = ValidateExcelCellName(job, excelCellName.ToString());
					excelLinksList = excelLinkDictionary[excelCellName];

					// An invalid cell keeps the value read from the previous valid cell, but it is
					// never applied because the update below also requires a valid cell.
					if (isCellValid)
						excelValue = GetCellValue(job, excelCellName.ToString());

					ExcelLink excelLink = null;

					for (int index = excelLinksList.Count - 1; index > -1; index--)
					{
						excelLink = excelLinksList[index];

						// update cell names
						if (excelLink.CellNameExists != isCellValid)
							BusinessObjectFactory.RequestWorkOnProperty(excelLink.JobAttachedTo, excelLink, "CellNameExists", false, isCellValid);

						if (isCellValid)
							UpdateLinkedBusinessObject(job, excelLink, excelValue);
					}
				}

				return;
			}
			finally
			{
				ProgressBarDialog.Instance.Step(job.IsLibraryJob ?
					UIContent.ExcelManagerProgressUpdateHDStepRecalculatingLibrary :
					UIContent.ExcelManagerProgressUpdateHDStepRecalculatingJob);

				// 2005.05.20: Excel will be updating quite abit right here, give it a chance to do so
				ProgressBarDialog.Instance.WorkCompleted();

				BusinessObjectFactory.DisplayColumnChangeValidationResult();
				BusinessObjectManager.Instance.IsUpdatingJobFromLinks = false;

				//Data from BOC is always pulled in inches, so there is no need to convert back to metric.

				if (excelWasClosed)
					CloseWorkbook(job, false, true);
			}
		}

		/// <summary>
		/// Invoke the UpdateLinkedBusinessObjectBase function, marshalling to the gui if necessary.
		/// </summary>
		public bool UpdateLinkedBusinessObject(Job job, ExcelLink excelLink, string excelValue)
		{
			// Called off the GUI thread, the update is queued on the GUI thread and false is
			// returned at once, so false here does not mean the update failed. The handler
			// delegate is created once and reused for every marshalled call.
			if (GuiThreadInvoker.InvokeRequired)
			{
				if (mUpdateLinkedBusinessObjectHandler == null)
					mUpdateLinkedBusinessObjectHandler = new UpdateLinkedBusinessObjectHandler(
						this.UpdateLinkedBusinessObject);

				GuiThreadInvoker.BeginInvoke(mUpdateLinkedBusinessObjectHandler, job, excelLink, excelValue);
				return false;
			}
			else
			{
				BusinessObject businessObject = excelLink.GetLinkedBusinessObject();

				if (businessObject == null)
					return false;

				bool needsToBeSaved;

				// The link's own cached ExcelValue is updated before the business object. This
				// runs even when the business object later rejects the value.
				ExcelLinkFactory.GetFactory()
					.ProcessDataColumnEvent(excelLink, "ExcelValue", excelValue, InputSource.Excel, out needsToBeSaved);

				ColumnInfo columnInfo = businessObject.Factory.GetColumnInfo(excelLink.FieldName);
				IRequest request = businessObject.Factory.ProcessDataColumnEvent(businessObject,
					excelLink.FieldName, businessObject.GetExcelValue(excelLink, excelValue, columnInfo),
					InputSource.Excel, out needsToBeSaved);

				// A change that needs saving but produces no request means the link can no longer
				// be applied, so the link itself is deleted and false is returned. A change that
				// does produce a request marks the business object as updated from a link.
				if (needsToBeSaved && request == null)
				{
					DeleteLink(excelLink);

					return false;
				}
				else if (needsToBeSaved)
					businessObject.OnUpdatedFromLink();

				return true;
			}
		}

		private static void DeleteLink(ExcelLink excelLink)
		{
			BusinessObjectFactory.RequestWork(excelLink.JobAttachedTo, excelLink, "Delete", true);
		}

		/// <summary>
		/// Unlink the object.
		/// </summary>
		public void UnLinkExcelCell(BusinessObject businessObject, string fieldName)
		{
			ExcelLink excelLink = GetFieldLink(businessObject, fieldName);

			if (excelLink != null)
				DeleteLink(excelLink);
		}

		public bool CloseAllWorkbooks()
		{
			return SaveBeforeHiding(null);
		}
		#endregion
		#region "Event handler utilities"

		protected void SubscribeCommonEventHandlers()
		{
			DialogManager.Instance.CloseAllDialogs += this.HandleCloseAllDialogs;
			JobFactory.GetFactory().JobSavedGUI += this.HandleJobSavedGUI;
			JobFactory.GetFactory().JobClosingGUI += this.HandleJobClosingGUI;
			JobFactory.GetFactory().JobIsDirty += this.HandleJobIsDirty;
			JobFactory.GetFactory().AllJobsClosing += this.HandleAllJobsClosing;
			JobFactory.GetFactory().AllJobsClosingFailed += this.HandleAllJobsClosingFailed;
		}

		private void UnsubscribeCommonEventHandlers()
		{
			DialogManager.Instance.CloseAllDialogs -= this.HandleCloseAllDialogs;
			JobFactory.GetFactory().JobSavedGUI -= this.HandleJobSavedGUI;
			JobFactory.GetFactory().JobClosingGUI -= this.HandleJobClosingGUI;
			JobFactory.GetFactory().JobIsDirty -= this.HandleJobIsDirty;
			JobFactory.GetFactory().AllJobsClosing -= this.HandleAllJobsClosing;
			JobFactory.GetFactory().AllJobsClosingFailed -= this.HandleAllJobsClosingFailed;
		}
		#endregion
		#region "Execution terminators"
		
		///<summary>
		/// Stop using the spreadsheet object and release that object, if it exists.
		/// Also, unsubscribe event handlers that make use of the spreadsheet package
		/// because things won't be able to operate further.
		/// </summary>
		public void EmergencyShutdown(Exception e)
		{
			//Log the error.

			if (e != null)
				LogManager.Log(e);

			//We're entering an error state, so we'll prevent further excel interaction.

			try
			{
				//Shut down gui helpers.

				mStopProcessing = true;

				try
				{
					// Each helper is shut down in its own try, so one failing helper does not stop
					// the others. ShutDownInstance runs in a finally, so the instance is released
					// whatever happens.
					foreach (ExcelGuiHelper guiHelper in mGuiHelpers)
					{
						try
						{
							if (guiHelper != null)
								guiHelper.EmergencyShutdown();
						}
						catch (Exception ge)
						{
							LogManager.Log(Level.SpreadsheetIntegration, ge);
						}
					}
				}
				catch (Exception ge)
				{
					LogManager.Log(Level.SpreadsheetIntegration, ge);
				}
				finally
				{
					//Close the spreadsheet instance.
					ShutDownInstance();
				}

				// SN-V2-04073
				if (e != null)
					ErrorHandler.Instance.ShowError(UIContent.WorkbookExceptionThrown, e.ToString());
			}
			catch (Exception innerExc)
			{
				LogManager.Log(Level.SpreadsheetIntegration, innerExc);
			}
			finally
			{
				UnsubscribeCommonEventHandlers();
			}
		}
		#endregion
		#region "File management"

		public void CopyJobWorkbook(string sourceJobCode, Job destinationJob)
		{
			try
			{
				this.CopyWorkbookCommon(sourceJobCode, destinationJob);
			}
			catch (Exception exc)
			{
				// The file name in the error message is built from the destination job, with a
				// wildcard extension when no file exists yet.
				string sourceNameNoPath = GetExistingExcelFileNameNoPath(destinationJob.Code) ??
					GetExcelFileNameNoPath(destinationJob.Code, ".xls*");

				LogManager.Log(exc);
				ErrorHandler.Instance.ShowError(UIContent.Error,
					String.Format(UIContent.ExcelManagerErrorCopyFileFailed, CommonStrings.Tokens.Components.ProductNameEstimate), String.Format(UIContent.ExcelManagerErrorCopyFileFailedDetail, sourceNameNoPath));
			}
		}

		public void CopyWorkbookCommon(string sourceJobCode, Job destinationJob)
		{
			// In a network deployment the copy goes through the job file service, which downloads
			// under the destination name and then uploads. Otherwise a local file copy is made.
			if (AppConfiguration.Instance.IsNetworkDeployment)
			{
				string sourceFileNameNoPath = GetExistingExcelFileNameNoPath(sourceJobCode);
				
				if (sourceFileNameNoPath == null)
				{
					ErrorHandler.Instance.ShowError(string.Format(UIContent.SpreadsheetManagerWorkbookNotFoundError,
						sourceJobCode), null);
					return;
				}

				// The destination keeps the source file's extension. For example, source "J1.xlsm"
				// copied to job "J2" becomes "J2.xlsm".
				string destinationFileNameNoPath = GetExcelFileNameNoPath(destinationJob.Code,
					Path.GetExtension(sourceFileNameNoPath));
				
				BusinessObjectFactory.DownloadJobFile(sourceJobCode, sourceFileNameNoPath, 
					destinationJob.Code, destinationFileNameNoPath);
				BusinessObjectFactory.UploadJobFile(destinationJob, destinationFileNameNoPath);

				return;
			}

			string sourceFileName = GetExistingExcelFileName(sourceJobCode);
			
			if (sourceFileName == null)
			{
				ErrorHandler.Instance.ShowError(string.Format(UIContent.SpreadsheetManagerWorkbookNotFoundError, 
					sourceJobCode), null);
				return;
			}

			string destinationFileName = GetExcelFileName(destinationJob.Code, Path.GetExtension(sourceFileName));

			// The local copy overwrites any existing destination workbook that has the same
			// extension. A workbook with a different extension is left in place.
			File.Copy(sourceFileName, destinationFileName, true);
		}
		#endregion
	}
}
