/*
 * Loads a job whose display currency is set to Euro in the app configuration, with a Euro currency
 * row, a root cost item and one price breakdown item for each of ten predefined IDs. It then opens
 * the price breakdown dialog on that job and checks that an amount written to the dialog's
 * TargetPrice label reads back with the EUR code.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The price breakdown window of a job whose amounts are shown in euros.
	/// </summary>
	public class PBSDialogTests
	{
		[Fact]
		public void PBSDialogShowsItsAmountsInTheDisplayCurrency()
		{
			CostItemTestJob stored = new CostItemTestJob();
			// The setting is keyed by the job name, which must match the name passed to Load
			// below.
			AppConfiguration.Instance.SetDisplayCurrencyName("PBS-1", "Euro");
			stored.Rows["Currencies"] = new[] { Row(CurrencyFactory.GetFactory(), Guid.NewGuid(), "Name", "Euro", "Code", "EUR") };
			// The job's root cost item, which holds its totals, and the price breakdown's items.
			stored.Rows["CostItems"] = new[] { stored.CostItem(Guid.NewGuid(), "WbsCode", "0", "Code", "0", "Description", "Job", "PredefinedID", 1) };
			stored.Rows["PBSItems"] = new[]
			{
				PBSItemFactory.PredefinedID.TargetPrice, PBSItemFactory.PredefinedID.Profit, PBSItemFactory.PredefinedID.Markup,
				PBSItemFactory.PredefinedID.DirectCostMarkup, PBSItemFactory.PredefinedID.IndirectCostMarkup, PBSItemFactory.PredefinedID.Cost,
				PBSItemFactory.PredefinedID.DirectCost, PBSItemFactory.PredefinedID.IndirectCost, PBSItemFactory.PredefinedID.JobOverhead,
				PBSItemFactory.PredefinedID.BusinessOverhead,
			}.Select(id => Row(PBSItemFactory.GetFactory(), Guid.NewGuid(), "Description", id.ToString(), "PredefinedID", (int)id)).ToArray();
			Job job = stored.Load("PBS-1", true);

			// The dialog manager gives each window its command manager.
			Assert.NotNull(DialogManager.Instance);
			PBSDialog dialog = new PBSDialog();
			try
			{
				dialog.Init(job);
				Label targetPrice = Field<Label>(dialog, "TargetPrice");
				// The plain number goes in, and the assertion shows that the label's text comes
				// back carrying the currency code.
				targetPrice.Text = "1234.5";
				Assert.Contains("EUR", targetPrice.Text);
			}
			finally
			{
				// Disposed in finally so the window is released even when an assertion fails.
				dialog.Dispose();
			}
		}

		/// <summary>
		/// Reads a private instance field declared on PBSForm from the dialog; the cast fails if
		/// the field is not a T.
		/// </summary>
		private static T Field<T>(PBSDialog dialog, string name)
		{
			return (T)typeof(PBSForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
		}
	}
}
