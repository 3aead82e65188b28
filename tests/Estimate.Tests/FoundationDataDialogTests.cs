using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.DataFoundationServices.Tests;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.MainInterface.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.MainInterface.Tests
{
	[Collection(FoundationJobEnvironment.CollectionName)]
	public class FoundationDataDialogTests
	{
		/// <summary>
		/// The window that edits units of measure is the one their factory names in this assembly;
		/// opened as DialogManager opens a register, it lists the job's units.
		/// </summary>
		[Fact]
		public void UnitsOfMeasureOpenTheFoundationDataWindowListingTheJobsUnits()
		{
			Job job = FoundationJobEnvironment.LoadedJob;
			UnitOfMeasureFactory factory = UnitOfMeasureFactory.GetFactory();

			Form dialog = (Form)Activator.CreateInstance(factory.GetRegisterDialogTypeForEditing());
			((IRegisterDialog)dialog).Init(job, factory);
			dialog.Show();
			try
			{
				Assert.IsType<FoundationDataDialog>(dialog);
				GridViewEx view = ((GridControlEx)typeof(StandardRegisterForm).GetField("gridControl", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(dialog)).PrimaryView;
				string[] names = Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "Name")).OrderBy(x => x).ToArray();
				Assert.Equal(new[] { "Box", "Each", "Linear Feet", "Meter" }, names);
			}
			finally
			{
				dialog.Close();
			}
		}
	}
}
