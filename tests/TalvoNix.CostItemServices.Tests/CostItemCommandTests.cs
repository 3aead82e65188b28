using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The cost item commands, run from the cost item register's menu.
	/// </summary>
	public class CostItemCommandTests
	{
		/// <summary>Indent makes the selected cost item the child of the item above it.</summary>
		[Fact]
		public void IndentMovesACostItemUnderItsPreviousSibling()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid root = Guid.NewGuid(), first = Guid.NewGuid(), second = Guid.NewGuid();
			stored.Rows["CostItems"] = new[]
			{
				stored.CostItem(root, "Code", "", "Description", "Job", "WbsCode", "0"),
				stored.CostItem(first, "Code", "10", "Description", "Clearing", "WbsCode", "1", "ParentUID", root),
				stored.CostItem(second, "Code", "20", "Description", "Grubbing", "WbsCode", "2", "ParentUID", root),
			};
			stored.AddNotes(root, first, second);
			Job job = stored.Load("Indent-1", true);
			CostItem item = CostItemFactory.GetFactory().GetBusinessObjects(job).Cast<CostItem>().Single(x => x.UID == second);

			Form register = DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
			try
			{
				((RegisterController)typeof(CostItemRegisterDialog).GetField("mCostItemRegisterController", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(register)).SelectBusinessObjects(new ArrayList { item }, true, true);
				((HDBaseForm)register).ActionManager.DoAction("Indent", InterfaceFlags.Menu);

				// The move is made by a request on the business object thread.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => item.ParentCostItem?.UID == first, 5000));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, register);
			}
		}

		/// <summary>
		/// Production of an item with a take-off quantity but no hours keeps its saved units per hour, which
		/// rebuild the hours when the quantity comes back from zero.
		/// </summary>
		[Fact]
		public void ProductionWithoutHoursKeepsTheSavedUnitsPerHour()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid root = Guid.NewGuid(), item = Guid.NewGuid();
			stored.Rows["CostItems"] = new[]
			{
				stored.CostItem(root, "Code", "", "Description", "Job", "WbsCode", "0"),
				stored.CostItem(item, "Code", "10", "Description", "Clearing", "WbsCode", "1", "ParentUID", root, "TakeOffQuantity", 200.0, "SavedUMPerHour", 25.0),
			};
			stored.AddNotes(root, item);
			Job job = stored.Load("Production-1", true);

			Assert.Equal(25.0, (double)BusinessObjectRequestManager.RequestLocalWork(null, typeof(CostItemCommandTests), false, nameof(UpdateProduction), null,
				CostItemFactory.GetFactory().GetBusinessObject(job, item)));
		}

		public static double UpdateProduction(CostItem item)
		{
			item.RequestUpdateProduction(false);
			return item.SavedUMPerHour.StoredValue;
		}
	}
}
