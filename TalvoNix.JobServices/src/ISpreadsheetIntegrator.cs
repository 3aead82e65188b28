/*
 * Plug-in contract for workbooks: it opens library or job workbooks and moves data in both
 * directions between workbooks and the library, the current job or all jobs.
 */
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
	public interface ISpreadsheetIntegrator
	{
		string ProductID	{get;}	// Spreadsheet Plug-In ProgID.
		void OpenLibraryWorkbook(Form mainForm);
		void OpenJobWorkbook(Form mainForm);
		void UpdateLibraryFromWorkbook(Form mainForm);
		void UpdateCurrentJobFromWorkbook(Form mainForm);
		void UpdateAllJobsFromWorkbooks(Form mainForm);
		void UpdateWorkbookFromLibrary(Form mainForm);
		void UpdateWorkbookFromCurrentJob(Form mainForm);
		void UpdateWorkbooksFromAllJobs(Form mainForm);
		void UpdateAllLinks(Form mainForm);
	}
}
