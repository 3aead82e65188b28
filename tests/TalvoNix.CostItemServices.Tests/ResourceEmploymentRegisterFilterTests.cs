using System;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>The resource employment register's filters, chosen from its menu.</summary>
	public class ResourceEmploymentRegisterFilterTests
	{
		/// <summary>
		/// Filter Clear removes the Is Delta filter that Filter Employment Is Delta set: both employments show again.
		/// </summary>
		[Fact]
		public void FilterClearRemovesTheIsDeltaFilter()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid root = Guid.NewGuid(), walls = Guid.NewGuid(), fixedCost = Guid.NewGuid(), each = Guid.NewGuid(), labor = Guid.NewGuid();
			stored.Rows["CostItems"] = new[]
			{
				stored.CostItem(root, "WbsCode", "0", "Code", "", "Description", "Job"),
				stored.CostItem(walls, "WbsCode", "1", "Code", "10", "Description", "Walls", "ParentUID", root, "IsLeaf", true),
			};
			stored.AddNotes(root, walls);
			// Two employments of a labour resource on item 10, one of them changed from its default (Is Delta).
			stored.Rows["CostDrivers"] = new[] { Row(CostDriverFactory.GetFactory(), fixedCost, "Description", "Fixed") };
			stored.Rows["UnitsOfMeasure"] = new[] { Row(UnitOfMeasureFactory.GetFactory(), each, "Name", "Each") };
			object[] resource = ResourceRow(labor, "LAB", ResourceTypes.Labour, 1);
			Set(ResourceFactory.GetFactory(), resource, "CostDriverUID", fixedCost);
			Set(ResourceFactory.GetFactory(), resource, "UnitOfMeasureUID", each);
			stored.Rows["Resources"] = new[] { resource };
			EmploymentFactory employments = EmploymentFactory.GetFactory();
			stored.Rows["ResourceEmployments"] = new[]
			{
				Row(employments, Guid.NewGuid(), "EmploymentType", (int)Employment.EmploymentTypes.ResourceEmployment, "CostItemUID", walls,
					"ResourceUID", labor, "CostDriverUID", fixedCost, "Description", "LAB", "IsDelta", true),
				Row(employments, Guid.NewGuid(), "EmploymentType", (int)Employment.EmploymentTypes.ResourceEmployment, "CostItemUID", walls,
					"ResourceUID", labor, "CostDriverUID", fixedCost, "Description", "LAB"),
			};
			Job job = stored.Load("EmploymentFilter-1", true);

			Form register = DialogManager.Instance.ShowRegisterDialog(job, employments);
			try
			{
				GridViewEx view = ((GridControlEx)typeof(ResourceEmploymentRegisterForm).GetField("gridResourceEmployments", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(register)).PrimaryView;
				Assert.Equal(2, view.RowCount);

				((HDBaseForm)register).ActionManager.DoAction("FilterEmploymentIsDelta", InterfaceFlags.Menu);
				Assert.Equal(1, view.RowCount);

				((HDBaseForm)register).ActionManager.DoAction("FilterClear", InterfaceFlags.Menu);
				Assert.Equal(2, view.RowCount);
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, register);
			}
		}
	}
}
