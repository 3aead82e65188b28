using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.ReportServices.Tests
{
	public class PrintTests
	{
		public class Row
		{
			public string Code { get; set; }
			public double Quantity { get; set; }
		}

		/// <summary>
		/// With no header and footer saved in the user preferences, the defaults are filled with the
		/// job (the library job under its readable name) and the report title.
		/// </summary>
		[Fact]
		public void AGridsPrintLinkHeadsItsPagesWithTheJobAndTheReportTitle()
		{
			UserPreferences.FilePath = Path.Combine(Path.GetTempPath(), "TalvoNix.ReportServices.Tests", Path.GetRandomFileName(), "UserPreferences.xml");
			using (Form form = new Form())
			{
				GridControlEx grid = new GridControlEx { Dock = DockStyle.Fill };
				form.Controls.Add(grid);
				form.Show();
				grid.SetDataSource(new BindingList<Row> { new Row { Code = "A", Quantity = 1 }, new Row { Code = "B", Quantity = 2 } });
				JobReportTitleBuilder title = new JobReportTitleBuilder { JobCode = "hdlibrary", JobDescription = "Standard items", ReportTitle = "Cost Item Register" };

				using (HDPrintableComponentLink link = HDPrintHelper.CreateLink(grid, title))
				{
					PageHeaderFooter headerFooter = (PageHeaderFooter)link.PageHeaderFooter;
					Assert.EndsWith("\r\n" + UIContent.JobReadableLibraryCode + "--Standard items", headerFooter.Header.Content[0]);
					Assert.Equal("Cost Item Register", headerFooter.Header.Content[1]);
					Assert.Equal(1, link.PrintingSystem.PageCount);
				}
			}
		}
	}
}
