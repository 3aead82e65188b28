using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The pay item window's commands, run from its menu on a job whose cost items are assigned to its pay items.
	/// </summary>
	public class PayItemCommandTests
	{
		/// <summary>
		/// Tools, Auto Price, Direct Cost prices each pay item at its assigned direct cost over its pay quantity.
		/// </summary>
		[Fact]
		public void AutoPriceDirectCostSetsTheUnitPricesFromTheDirectCosts()
		{
			CostItemTestJob stored = new CostItemTestJob();
			// The start-up's payment status and alternate scenario factories, which follow the pay items' prices.
			lock (typeof(PayItemCommandTests))
			{
				if (AlternateScenarioFactory.GetFactory().TableName == null)
				{
					PaymentStatusFactory.Initialize();
					AlternateScenarioFactory.Initialize();
					AlternateScenarioPayItemFactory.Initialize();
					AlternateScenarioAssignmentFactory.Initialize();
				}
			}
			Guid plug = Guid.NewGuid(), unitPrice = Guid.NewGuid(), root = Guid.NewGuid();
			Guid[] payItems = { Guid.NewGuid(), Guid.NewGuid() }, costItems = { Guid.NewGuid(), Guid.NewGuid() };
			// The job's base alternate is active (its scenario holds the prices); it has the Plug cost source and the
			// Unit Price payment method.
			Set(AlternateFactory.GetFactory(), ((object[][])stored.Rows["Alternates"])[0], Alternate.IS_ACTIVE_COLUMN, true);
			Add(stored, "CostSources", Row(CostSourceFactory.GetFactory(), plug, "Description", CostSource.Plug));
			Add(stored, PaymentMethodFactory.GetFactory().TableName, Row(PaymentMethodFactory.GetFactory(), unitPrice, "TypeName", PaymentMethod.UnitCostTypeName));
			// The price breakdown's markup (beside the job's target price), which the window's proposal recap shows.
			Add(stored, PBSItemFactory.GetFactory().TableName, Row(PBSItemFactory.GetFactory(), Guid.NewGuid(), "PredefinedID", (int)PBSItemFactory.PredefinedID.Markup));
			// Pay items 1 and 2 (10 and 4 units), each with a plugged materials cost item: 10 units at 5 and 2 units
			// at 30, direct costs 50 and 60.
			Add(stored, PayItemFactory.GetFactory().TableName, payItems.Select((x, i) => Row(PayItemFactory.GetFactory(), x, "PositionCode", (i + 1).ToString(),
				"HiddenSort", HiddenSortHelper.GetSortableCode((i + 1).ToString()), "OriginalPayQuantity", i == 0 ? 10.0 : 4.0, "PaymentMethodUID", unitPrice)).ToArray());
			Add(stored, "CostItems", costItems.Select((x, i) => stored.CostItem(x, "WbsCode", (i + 1).ToString(), "HiddenSort", HiddenSortHelper.GetSortableCode((i + 1).ToString()),
				"ParentUID", root, "IsLeaf", true, "CostSourceUID", plug, "CostSegmentUID", stored.DirectCostSegment, "PayItemUID", payItems[i],
				"TakeOffQuantity", i == 0 ? 10.0 : 2.0, "PayQuantity", i == 0 ? 10.0 : 2.0))
				.Prepend(stored.CostItem(root, "WbsCode", "0", "Description", "Job", "PredefinedID", 1)).ToArray());
			Add(stored, CostItemPlugFactory.GetFactory().TableName, costItems.Select((x, i) => Row(CostItemPlugFactory.GetFactory(), Guid.NewGuid(), "CostItemUID", x,
				"_PlugValue@0", i == 0 ? 5.0 : 30.0, "_PlugValue@" + Index("Materials"), i == 0 ? 5.0 : 30.0)).ToArray());
			Job job = stored.Load("PayItemAutoPrice-1", true);
			// BidMaster's PBS descriptions (the titles of the window's item recap), as CustomTitlesManager reads them once the job is ready.
			DataTable descriptions = new DataTable("PBSDescriptions");
			descriptions.Columns.Add("PredefinedID", typeof(int));
			descriptions.Columns.Add("Description", typeof(string));
			descriptions.Columns.Add("DefaultDescription", typeof(string));
			typeof(CustomTitlesManager).GetField("mPbsDescriptions", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, descriptions);

			Form window = DialogManager.Instance.ShowRegisterDialog(job, PayItemFactory.GetFactory());
			try
			{
				Assert.IsType<PayItemDialog>(window);
				((HDBaseForm)window).ActionManager.DoAction("DirectCost", InterfaceFlags.Menu);

				Assert.Equal(new[] { 5.0, 15.0 }, payItems.Select(x => PayItemFactory.GetFactory().GetPayItem(job, x).UnitPrice.StoredValue));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, window);
			}
		}

		private static void Add(CostItemTestJob stored, string table, params object[][] rows)
		{
			stored.Rows[table] = ((object[][])stored.Rows[table] ?? new object[0][]).Concat(rows).ToArray();
		}

		/// <summary>
		/// A total typed on a pay item candidate of zero pay quantity keeps the total the quantity times the unit price.
		/// </summary>
		[Fact]
		public void ATotalOnACandidateOfZeroQuantityLeavesNoBrokenPrice()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid uid = Guid.NewGuid();
			Add(stored, PayItemCandidateFactory.GetFactory().TableName, Row(PayItemCandidateFactory.GetFactory(), uid, "PositionCode", "1", "OriginalPayQuantity", 0.0));
			stored.Rows["CostItems"] = new[] { stored.CostItem(Guid.NewGuid(), "WbsCode", "0", "Description", "Job", "PredefinedID", 1) };
			Job job = stored.Load("PayItemCandidate-1", true);
			PayItemCandidate candidate = PayItemCandidateFactory.GetFactory().GetPayItemCandidate(job, uid);

			BusinessObjectRequestManager.RequestWork(job, candidate, "set_TotalPrice", null, 100.0);

			Assert.Equal(0.0, candidate.UnitPrice.StoredValue);
			Assert.Equal(0.0, candidate.TotalPrice);
		}

		/// <summary>
		/// A pay item with a unit price alert, its price inside it, is not flagged for its share of the job.
		/// </summary>
		[Fact]
		public void APriceInsideItsUnitPriceAlertIsNotFlaggedForItsJobShare()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid uid = Guid.NewGuid();
			// Its total is the whole job's price, above its job share of 1..50 %.
			Add(stored, PayItemFactory.GetFactory().TableName, Row(PayItemFactory.GetFactory(), uid, "PositionCode", "1", "HiddenSort", HiddenSortHelper.GetSortableCode("1"),
				"OriginalPayQuantity", 1.0, "UnitPrice", 10.0, "TotalPrice", 10.0, "AlertPriceMin", 5.0, "AlertPriceMax", 20.0, "AlertJobMin", 1.0, "AlertJobMax", 50.0));
			stored.Rows["CostItems"] = new[] { stored.CostItem(Guid.NewGuid(), "WbsCode", "0", "Description", "Job", "PredefinedID", 1) };
			Job job = stored.Load("PayItemAlert-1", true);

			Assert.False(PayItemFactory.GetFactory().GetPayItem(job, uid).GetDisplayStyle("UnitPrice").HasFlag(DisplayStyle.Warning));
		}

		/// <summary>
		/// A pay item cut from an unlocked job into a pay-item-locked one may move once the warning (its cost items stay
		/// behind) is accepted: only its setup data goes, and the copy options are not asked again.
		/// </summary>
		[Fact]
		public void CutIntoALockedJobIsAllowedOnceTheWarningIsAccepted()
		{
			CostItemTestJob source = new CostItemTestJob(), destination = new CostItemTestJob();
			Guid payItem = Guid.NewGuid();
			Add(source, PayItemFactory.GetFactory().TableName, Row(PayItemFactory.GetFactory(), payItem, "PositionCode", "1",
				"HiddenSort", HiddenSortHelper.GetSortableCode("1")));
			Job sourceJob = source.Load("PayItemCut-1", true), destinationJob = destination.Load("PayItemCut-2", true);
			BusinessObjectRequestManager.RequestLocalWork(null, typeof(PayItemCommandTests), false, nameof(LockPayItems), null, destinationJob);

			// The insert's first step, which asks the user; each window it opens is answered with OK.
			object[] arguments = { destinationJob, null, new ArrayList { PayItemFactory.GetFactory().GetPayItem(sourceJob, payItem) },
				BusinessObjectFactory.InsertActionFlags.Cut, new Hashtable() };
			object allowed;
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += (sender, e) =>
				{
					Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
					if (modal != null)
						modal.DialogResult = DialogResult.OK;
				};
				timer.Start();
				allowed = typeof(PayItemFactory).GetMethod("PreInsertBusinessObjects", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(PayItemFactory.GetFactory(), arguments);
			}

			Assert.True((bool)allowed);
			Assert.Equal(PayItemCopyConfirmationDialog.CopyOptions.SetupDataOnly, ((Hashtable)arguments[4])["CopyPayItemDialog"]);
		}

		public static void LockPayItems(Job job)
		{
			job.PayItemLocked = true;
		}
	}
}
