using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The tools of the cost item record windows, run through the window's own commands.
	/// </summary>
	public class RecordToolTests
	{
		/// <summary>
		/// Default Dependencies on a dependent cost item's record sets the item back to its
		/// predefined dependencies: a leaf item uses its filter again.
		/// </summary>
		[Fact]
		public void DefaultDependenciesPutsADependentCostItemBackOnItsFilter()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid root = Guid.NewGuid(), dependentUid = Guid.NewGuid();
			stored.Rows["CostItems"] = new[]
			{
				stored.CostItem(root, "WbsCode", "0", "Code", "", "Description", "Job", "ParentUID", Guid.Empty),
				stored.CostItem(dependentUid, "WbsCode", "1", "Code", "90", "Description", "Markup", "ParentUID", root,
					"CostItemType", (int)CostItem.CostItemTypes.Dependent, "UseFilter", false, "IsLeaf", true),
			};
			// The dependent item's filter on the cost items.
			stored.Rows[DependentCostItemFilterFactory.GetFactory().TableName] = new[] { Row(DependentCostItemFilterFactory.GetFactory(), Guid.NewGuid(),
				"DependentCostItemUID", dependentUid, "TableName", CostItemFactory.GetFactory().TableName) };
			// Each cost item's notes, made with it.
			stored.AddNotes(root, dependentUid);
			// The predefined cost curves, which the record's look-ups offer.
			stored.Rows["CostCurves"] = ((object[][])stored.Rows["CostCurves"]).Concat(new[] { CostCurveFactory.CostItemPeriodsDescription,
				CostCurveFactory.EmployedCostItemDescription, CostCurveFactory.ResourcePeriodsDescription }
				.Select(x => Row(CostCurveFactory.GetFactory(), Guid.NewGuid(), "Description", x))).ToArray();
			// The Plug and Quote cost sources, by which a dependent item splits its cost.
			stored.Rows["CostSources"] = ((object[][])stored.Rows["CostSources"]).Concat(new[] { CostSource.Plug, CostSource.Quote }
				.Select(x => Row(CostSourceFactory.GetFactory(), Guid.NewGuid(), "Description", x))).ToArray();
			// The cost items' register in the Factories table, with a field for each of its user tag columns.
			Guid factoryUid = Guid.NewGuid();
			stored.Rows["Factories"] = new[] { Row(FactoryFactory.GetFactory(), factoryUid, "TableName", CostItemFactory.GetFactory().FactoryForUserTags.TableName, "HasTags", true) };
			stored.Rows["Fields"] = CostItemFactory.GetFactory().ColumnInfos.Cast<ColumnInfo>().Where(x => x.Factory is UserTagFactory)
				.Select(x => Row(FieldFactory.GetFactory(), Guid.NewGuid(), "FactoryUID", factoryUid, "FieldName", x.mColumnName)).ToArray();
			Job job = stored.Load("RecordTools-1", true);
			DependentCostItem dependent = CostItemFactory.GetFactory().GetBusinessObjects(job).OfType<DependentCostItem>().Single();
			Assert.False(dependent.UseFilter);

			Form register = DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
			Form dialog = null;
			try
			{
				((RegisterController)typeof(CostItemRegisterDialog).GetField("mCostItemRegisterController", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(register)).OpenBusinessObjects(new ArrayList { dependent });
				dialog = RecordDialogController.GetVisibleDialog(dependent);
				Assert.IsType<DependentCostItemDialog>(dialog);

				((HDBaseForm)dialog).ActionManager.DoAction("DefaultDependencies", InterfaceFlags.Menu);

				// The reset is a request on the business object thread.
				Assert.True(SpinWait.SpinUntil(() => dependent.UseFilter, 5000));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, dialog);
				DialogManager.Instance.CloseDialog(job, register);
			}
		}
	}
}
