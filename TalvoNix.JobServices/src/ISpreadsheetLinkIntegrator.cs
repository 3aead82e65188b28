using System;
using System.Windows.Forms;
using System.Collections.Generic;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
	// Used to access services provided by the Excel Link interface which allows integration with Excel.
	// 
	public interface ISpreadsheetLinkIntegrator
	{
		// A client can register to receive feedback once the update has been complete. 
		event ExcelUpdatedEventHandler ExcelUpdated;

		//Get the cell coordinates of the active cell
		string GetActiveCellName(Job job);

		//Get the cell names and fieldnames of all business objects which are linked to an excel cell.
		List<CellInfo> GetWorkbookCellNames(Job job);

		/// <summary>
		/// Check this before hiding or accessing Excel.
		/// </summary>
		bool IsSafeToHideOrAccess	{get;}

		// In:
		// 	mainDialogHwnd - the mainDialog window handle
		//	setLink: false for Pull Excel Link Value, true to initially show Insert Link dialog.
		//	wasExcelVisible: false if excel app is used only for the purpose of linking value.
		//  linkToBusinessObjects: Business objects we are linking to.
		//  linkToColumnNames: Columns we are linking to.
		//  pushToExcel: true for push link, false for pull link
		//  prorate: true to multiply the source value by the estimate / takeoffs ratio.
		bool RespondToSelectionRegister(IntPtr mainDialogHwnd, bool setLink, bool wasExcelVisible, System.Collections.Generic.IEnumerable<BusinessObject> linkToBusinessObjects, System.Collections.Generic.IEnumerable<string> linkToColumnNames, bool pushToExcel, bool prorate);
		/// <summary>
		/// Shuts down the Excel instance.
		/// </summary>
		void ShutDownInstance();

		// Call this to display the selection register where the user can choose a cell in the excel workbook they would like to link the
		// business object property to.
		// In:
		// 	parentDialog: The parent business object dialog window.
		// linkToBusinessObjects: Business objects we are linking to.
		//  linkToFieldNames: property we are linking to.
		// isPushOnly: true for push link, false for pull link
		// prorate: true to use of the ratio between estimate and takeoff quantity.
		void ShowSelectionRegister(Form parentDialog, IEnumerable<BusinessObject> linkToBusinessObjects, IEnumerable<string> linkToFieldNames, bool isPushOnly, bool prorate);

		// Links to a cell in the current excel workbook, or selects an existing link. Called after the 
		// selection register has returned the cell name.
		// In:
		//		mainDialog - the main business object dialog window.
		//		businessObject - the business object to link
		//		fieldName - the fieldname or custom column displayName of the businessobject the link will reference
		//		pushToExcel - if true, sets up the cell to update the value in the excel cell whenever the value in the application changes.
		//		excelCellName - the name of the excel cell to link to
		//		prorate - triggers the use of the ratio between estimate and takeoff quantities
		void LinkToExcel(Form mainDialog, BusinessObject businessObject, string fieldName, bool pushToExcel, bool prorate, string excelCellName);

		/// <summary>
		/// True when at least one workbook is visible.
		/// </summary>
		bool IsAnyWorkbookVisible	{get;}

		bool IsVisible(Job job);

		/// <summary>
		/// Shows or hides the job's workbook.
		/// </summary>
		void SetVisible(Job job, bool visible);

		/// <summary>
		/// Shuts down Excel after a failure; the exception is the cause.
		/// </summary>
		void EmergencyShutdown(Exception e);

		/// <summary>
		/// False when the workbook cannot be reached.
		/// </summary>
		bool WorkbookAccessible	{get;}

		// Used to determine whether the workbook is opened in read-only mode, so it can't be saved.
		bool IsWorkbookReadOnly(Job job);

		// Will open the workbook, or focus it if its already open.
		// In - job - the job to show
		//      readOnly - if true, the workbook is opened in read only mode
		bool ShowWorkbook(Job job, bool readOnly);

		
		// Returns the ExcelLink object of a business object field.
		ExcelLink GetFieldLink(BusinessObject businessObject, string fieldName);
		
		// Used to shift focus back to the excel cell linked to this value.
		void SetFocusToCell(Form mainDialog, BusinessObject businessObject, string fieldName);

		//closes all open workbooks without saving.
		bool CloseAllWorkbooks();

		/// <summary>
		/// Call this before using the other members.
		/// </summary>
		void Initialize();
		/// <summary>
		/// Set while a new job is being created.
		/// </summary>
		bool IsCreatingNewJob	{get;set;}
		/// <summary>
		/// Despite the parameter name, this takes a job code string.
		/// </summary>
		bool WorkbookExists(string job);
		/// <summary>
		/// Copies the source job's workbook to the destination job.
		/// </summary>
		void CopyJobWorkbook(string sourceJobCode, Job destinationJob);
		/// <summary>
		/// UpdateTalvoNixFromExcel pulls linked values from Excel; UpdateExcelFromTalvoNix pushes
		/// them to Excel.
		/// </summary>
		void UpdateTalvoNixFromExcel(Job job);
		void UpdateExcelFromTalvoNix(Job job);
		/// <summary>
		/// Register and unregister must be called in pairs.
		/// </summary>
		void RegisterGuiHelper(ExcelGuiHelper guiHelper);
		void UnregisterGuiHelper(ExcelGuiHelper guiHelper);
		/// <summary>
		/// Removes the link for one field.
		/// </summary>
		void UnLinkExcelCell(BusinessObject businessObject, string fieldName);
		void OpenDefineNameCellDialog(Job job);
		void ShowWorkbook(Form mainDialog, Job job);
		/// <summary>
		/// Synchronizes the job's links.
		/// </summary>
		void SynchLinks(Job job);
	}
}
