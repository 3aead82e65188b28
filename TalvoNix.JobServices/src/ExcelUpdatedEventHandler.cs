using Microsoft.Office.Interop.Excel;

namespace TalvoNix.JobServices
{
	// ExcelUpdatedEventHandler 
	//
	// This is the event handler type of the ISpreadsheetLinkIntegrator.ExcelUpdated event. 
	//
	// job - The job object affected by the Excel Synch.
	// workbook - The Excel workbook affected by the Excel Synch operation.
	// 
	public delegate void ExcelUpdatedEventHandler(Job job, Workbook workbook);
}
