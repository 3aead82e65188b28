using Xunit;

namespace TalvoNix.JobServices.Tests
{
	public class SpreadsheetLinkTests
	{
		/// <summary>
		/// The spreadsheet link starts behind its SpreadsheetLink licence. No licence is held here:
		/// the manager stays the job factory's spreadsheet provider but stops, and opens no workbook.
		/// </summary>
		[Fact]
		public void WithoutItsLicenceTheSpreadsheetLinkStopsAndOpensNoWorkbook()
		{
			JobFactory factory = JobTestEnvironment.Start();
			Job job = JobTestEnvironment.BidMasterJob;
			ISpreadsheetLinkIntegrator spreadsheet = factory.SpreadsheetLinkProvider;

			spreadsheet.Initialize();

			Assert.NotNull(factory.SpreadsheetProvider);
			Assert.False(spreadsheet.WorkbookAccessible);
			Assert.False(spreadsheet.ShowWorkbook(job, false));
		}
	}
}
