using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.ResourceServices;
using TalvoNix.QuoteServices;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobProgressServices;
using TalvoNix.JobProgressServices.GUI;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The cost item windows opened as the program opens them (DialogManager) on a job loaded from
	/// its stored state with the start-up's factories.
	/// </summary>
	public class CostItemWindowTests
	{
		private static Job mJob;
		private static readonly string[][] CostItems = { new[] { "10", "Excavation" }, new[] { "20", "Concrete" } };
		private static readonly Guid[] CostItemUids = { Guid.NewGuid(), Guid.NewGuid() };
		private static readonly Guid AccountUid = Guid.NewGuid(), CostItemProgressUid = Guid.NewGuid(), AccountProgressUid = Guid.NewGuid();
		private static readonly Guid UnawardedTagUid = Guid.NewGuid(), AwardedTagUid = Guid.NewGuid();
		internal static Job LoadCostItemJob()
		{
			Start();
			lock (typeof(CostItemWindowTests))
			{
				if (mJob != null)
					return mJob;
				ExcelLinkFactory.Initialize();
				InputControlFactory.Initialize();
				if (HaulCalculatorFactory.GetFactory().TableName == null)
					HaulCalculatorFactory.Initialize();
				FactoryFactory.Initialize();
				FieldFactory.Initialize();
				UserTagFactory.Initialize();
				SecondaryUnitFactory.Initialize();
				BareDescriptionFactory.Initialize();
				RevenueTimingFactory.Initialize();
				AlternateFactory.Initialize();
				QuantityDriverFactory.Initialize();
				CostSourceFactory.Initialize();
				CostSegmentFactory.Initialize();
				MeasurementTypeFactory.Initialize();
				MeasurementSystemFactory.Initialize();
				UnitOfMeasureFactory.Initialize();
				CurrencyFactory.Initialize();
				EmployeeRoleFactory.Initialize();
				QuantityRollUpFactory.Initialize();
				AccountFactory.Initialize();
				WbsFactory.Initialize();
				WbsDetailFactory.Initialize();
				WbsDetailAssignmentFactory.Initialize();
				PriceCategoryFactory.Initialize();
				PriceCategoryAssignmentFactory.Initialize();
				PayrollCodeFactory.Initialize();
				QuoteGroupTagFactory.Initialize();
				QuoteGroupScopeItemFactory.Initialize();
				LaborBurdenClassFactory.Initialize();
				FuelCostFactory.Initialize();
				CompetitorFactory.Initialize();
				ResourceAssemblyFactory.Initialize();
				ResourceAssemblyMemberFactory.Initialize();
				WeatherTagFactory.Initialize();
				OrganizationalCategoryFactory.Initialize();
				WageZoneFactory.Initialize();
				EmploymentCostFactory.Initialize();
				EmploymentFactory.Initialize();
				CostItemAdjustmentFactory.Initialize();
				DependentCostItemFilterFactory.Initialize();
				CostItemFactory.Initialize();
				PayItemFactory.Initialize();
				PayItemCandidateFactory.Initialize();
				CompetitorPayItemFactory.Initialize();
				PaymentMethodFactory.Initialize();
				CostItemPlugFactory.Initialize();
				DependentAssignmentFactory.Initialize();
				AllocationAssignmentFactory.Initialize();
				CostItemNotesFactory.Initialize();
				CostItemAddOnFactory.Initialize();
				AddOnCostFactory.Initialize();
				PBSItemFactory.Initialize();
				TaxAddOnFactory.Initialize();
				AlternateOverridePayItemFactory.Initialize();
				AlternateOverrideCostItemFactory.Initialize();
				ScheduleRelationFactory.Initialize();
				ScheduleRelationComponentFactory.Initialize();
				TalvoNix.PayItemServices.Budget.CostItemBudgetItemFactory.Initialize();
				QuoteFactory.Initialize();
				QuoteResourceItemFactory.Initialize();
				QuoteCostItemFactory.Initialize();
				TalvoNix.CostItemServices.BenchmarkServices.CostItemBenchmarkFactory.Initialize();
				TalvoNix.CostItemServices.BenchmarkServices.CostItemDataPointFactory.Initialize();
				ProgressItemFactory.Initialize();
				ProgressItemDetailFactory.Initialize();
				AccountUtilizationFactory.Initialize();
				AccountCostItemUtilizationFactory.Initialize();
				ShiftRateCalculatorFactory.Initialize();
				// A cost item's read-only check, which the menus' refresh asks, reads its calculation links.
				TalvoNix.CostItemServices.Parametric.CostItemAssemblyCalculationFactory.Initialize();
				TalvoNix.CostItemServices.Parametric.CostItemAssemblyCalculationLinkFactory.Initialize();
				// As the start-up does after the factories: the manager hands a ready job to them (JobReady).
				BusinessObjectManager.Instance.Initialize();
				// The program's actions and its windows' ribbons, as its start registers them.
				new TalvoNix.MainInterface.ActionInitializer().Initialize();
				TalvoNix.ServiceProviders.BidBuild.HDServiceProviderLoader.LoadRibbonWithPlugins();

				// Every job holds its base alternate, its Detail cost source, Fixed and Roll Up quantity drivers,
				// predefined cost curves and cost segments, and its stored cost items (under the
				// root item, WBS 0) point at them.
				Guid alternate = Guid.NewGuid(), detail = Guid.NewGuid(), fixedDriver = Guid.NewGuid(), linear = Guid.NewGuid(), overhead = Guid.NewGuid(), each = Guid.NewGuid(), root = Guid.NewGuid(), quote = Guid.NewGuid(), register = Guid.NewGuid();
				Hashtable rows = new Hashtable
				{
					{ "Alternates", new[] { Row(AlternateFactory.GetFactory(), alternate, "Code", Alternate.BaseCode) } },
					{ "CostSources", new[] { Row(CostSourceFactory.GetFactory(), detail, "Description", CostSource.Detail) } },
					{ "QuantityDrivers", new[] { Row(QuantityDriverFactory.GetFactory(), fixedDriver, "Description", "Fixed"),
						Row(QuantityDriverFactory.GetFactory(), Guid.NewGuid(), "Description", "Roll Up") } },
					{ "CostCurves", new[] { CostCurveFactory.LinearDescription, CostCurveFactory.CostItemPeriodsDescription, CostCurveFactory.EmployedCostItemDescription,
						CostCurveFactory.ResourcePeriodsDescription }.Select(x => Row(CostCurveFactory.GetFactory(), x == CostCurveFactory.LinearDescription ? linear : Guid.NewGuid(), "Description", x)).ToArray() },
					{ "CostSegments", new[] { CostSegmentFactory.DirectCostDescription, CostSegmentFactory.JobOverheadDescription, CostSegmentFactory.BusinessOverheadDescription }
						.Select(x => Row(CostSegmentFactory.GetFactory(), x == CostSegmentFactory.JobOverheadDescription ? overhead : Guid.NewGuid(), "Description", x)).ToArray() },
					{ "UnitsOfMeasure", new[] { Row(UnitOfMeasureFactory.GetFactory(), each, "Name", "EA") } },
					// The cost items' register in the Factories table, with a field for each of its user tag columns.
					{ "Factories", new[] { Row(FactoryFactory.GetFactory(), register, "TableName", CostItemFactory.GetFactory().FactoryForUserTags.TableName, "HasTags", true) } },
					{ "Fields", CostItemFactory.GetFactory().ColumnInfos.Cast<ColumnInfo>().Where(x => x.Factory is UserTagFactory)
						.Select(x => Row(FieldFactory.GetFactory(), Guid.NewGuid(), "FactoryUID", register, "FieldName", x.mColumnName)).ToArray() },
					{ "PBSItems", new[] { Row(PBSItemFactory.GetFactory(), Guid.NewGuid(), "PredefinedID", (int)PBSItemFactory.PredefinedID.TargetPrice) } },
					{ "CostItems", CostItems.Select((x, i) => new object[] { CostItemUids[i], x[0], x[1], (i + 1).ToString(), root })
						.Prepend(new object[] { root, "", "Job", "0", Guid.Empty })
						.Select(x => Row(CostItemFactory.GetFactory(), (Guid)x[0], "Code", x[1], "Description", x[2], "WbsCode", x[3], "ParentUID", x[4],
						"AlternateUID", alternate, "CostSourceUID", detail, "QuantityDriverUID", fixedDriver,
						"DefaultCostCurveUID", linear, "CostSegmentUID", overhead, "UnitOfMeasureUID", each, "IsCBSItem", true)).ToArray() },
					// Each cost item's notes, made with it.
					{ "CostItemNotes", CostItemUids.Append(root).Select(x => Row(CostItemNotesFactory.GetFactory(), Guid.NewGuid(), "ParentUID", x)).ToArray() },
					// Job tracking: the progress of cost item 10 and of account 100.
					{ "Accounts", new[] { Row(AccountFactory.GetFactory(), AccountUid, "Code", "100") } },
					{ "AccountUtilizations", new[] { Row(AccountUtilizationFactory.GetFactory(), Guid.NewGuid(), "AccountUID", AccountUid) } },
					{ "ProgressItems", new[]
						{
							Row(ProgressItemFactory.GetFactory(), CostItemProgressUid, "CostItemUID", CostItemUids[0], "AccountUID", AccountUid, "QuantityComplete", 5.0),
							Row(ProgressItemFactory.GetFactory(), AccountProgressUid, "AccountUID", AccountUid, "QuantityComplete", 7.0),
						}
					},
					// A seller's quote: cost item 10 priced and not awarded in one quote group, a resource awarded in another.
					{ "QuoteGroupTags", new[] { Row(QuoteGroupTagFactory.GetFactory(), UnawardedTagUid, "Description", "Paving"),
						Row(QuoteGroupTagFactory.GetFactory(), AwardedTagUid, "Description", "Cranes") } },
					{ "Quotes", new[] { Row(QuoteFactory.GetFactory(), quote, "Seller", "Acme") } },
					{ "QuoteCostItems", new[] { Row(QuoteCostItemFactory.GetFactory(), Guid.NewGuid(), "QuoteUID", quote, "ItemUID", CostItemUids[0],
						"QuoteGroupUID", UnawardedTagUid, "TotalPrice", 120.0) } },
					{ "QuoteResourceItems", new[] { Row(QuoteResourceItemFactory.GetFactory(), Guid.NewGuid(), "QuoteUID", quote, "ItemUID", Guid.NewGuid(),
						"QuoteGroupUID", AwardedTagUid, "Awarded", true) } },
					// Cost item 20's shift/rate calculator: one 10 hour shift, on Sunday, paid 12 hours at scale 1.
					{ "ShiftRateCalculators", new[] { Row(ShiftRateCalculatorFactory.GetFactory(), Guid.NewGuid(), "Name", "Day shift", "CostItemUID", CostItemUids[1],
						"Shift1Day0WorkHours", 10.0, "Shift1Day0Scale1", 12.0, "WorkHoursPerShift", 10.0, "PayHoursPerShift", 12.0, "ShiftsPerDay", 1.0,
						"DaysPerWeek", 1.0, "Scale1", 100.0) } },
				};
				// Loaded on the business object thread, as the program does.
				return mJob = (Job)BusinessObjectRequestManager.RequestLocalWork(null, typeof(CostItemWindowTests), false, nameof(Load), null, rows);
			}
		}

		public static Job Load(Hashtable rows)
		{
			Job job = LoadJob("Cost-1", rows);
			// The rest of the job's load (Job.LoadWork): the job is loaded, then made ready (JobReady,
			// where the cost items calculate their costs).
			JobFactory jobFactory = JobFactory.GetFactory();
			typeof(JobFactory).GetMethod("OnJobLoaded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jobFactory, new object[] { job, null });
			typeof(JobFactory).GetMethod("OnJobReady", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jobFactory, new object[] { job, null, null });
			return job;
		}


		private static T Field<T>(object owner, Type declaringType, string name)
		{
			return (T)declaringType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		[Fact]
		public void ScheduleStaysOutOfTheGridMenuWhileNoLicenceHoldsTheModule()
		{
			Job job = LoadCostItemJob();

			Form register = DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
			try
			{
				ToolStripItem[] menu = Field<GridControlEx>(register, typeof(CostItemRegisterForm), "gridCostItems").ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray();
				Assert.NotNull(ActionRepository.Instance.GetAction(typeof(CostItemFactoryActionConsumer), "Schedule"));
				Assert.False(SecurityManager.Instance.HasModule(ModuleFlags.Schedule));
				Assert.Contains(menu, x => x.AccessibleName == "Split");
				Assert.DoesNotContain(menu, x => x.AccessibleName == "Schedule");
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, register);
			}
		}

		/// <summary>
		/// The cost item register opens in the main window, lists the job's cost items, and its ribbon toggles the
		/// job's quantity flags.
		/// </summary>
		[Fact]
		public void CostItemRegisterListsTheCostItemsOfTheJob()
		{
			Job job = LoadCostItemJob();

			Form register = DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
			try
			{
				Assert.IsType<CostItemRegisterDialog>(register);
				GridViewEx view = Field<GridControlEx>(register, typeof(CostItemRegisterForm), "gridCostItems").PrimaryView;
				string[] rows = Enumerable.Range(0, view.RowCount)
					.Select(i => view.GetRowCellValue(i, "Code") + " " + view.GetRowCellValue(i, "Description")).OrderBy(x => x).ToArray();
				Assert.Equal(new[] { " Job", "10 Excavation", "20 Concrete" }, rows);

				// It loaded in the main window with its ribbon bound to the job: the quantity flag toggle turns the
				// job's quantity flags on and off (set by a request on the business object thread).
				Assert.IsType<TalvoNix.MainInterface.GUI.frmMainDialog>(register.MdiParent);
				DevExpress.XtraBars.BarItem quantityFlag = ((HDBaseForm)register).Ribbon.Items[RibbonPropertyBindingController.RibbonID_IsQuantityFlagActive];
				quantityFlag.PerformClick();
				Assert.True(System.Threading.SpinWait.SpinUntil(() => job.IsQuantityFlagActive, 5000));
				quantityFlag.PerformClick();
				Assert.True(System.Threading.SpinWait.SpinUntil(() => !job.IsQuantityFlagActive, 5000));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, register);
			}
		}

		/// <summary>The cost item register's tracking command opens the job tracking record of the cost item's progress.</summary>
		[Fact]
		public void TheTrackingRecordFindsTheProgressItemOfTheCostItem()
		{
			Job job = LoadCostItemJob();
			ProgressItem progressItem = ProgressItemFactory.GetFactory().GetProgressItem(job, CostItemProgressUid);

			AccountCostItemUtilizationFactoryConsumer.OpenJobTrackingRecord(job, CostItemFactory.GetFactory().GetCostItem(job, CostItemUids[0]));

			Form dialog = RecordDialogController.GetVisibleDialog(progressItem);
			try
			{
				Assert.IsType<CostItemTrackingRecordDialog>(dialog);
				Assert.Equal(5.0, double.Parse(Field<TextBox>(dialog, typeof(CostItemTrackingRecordDialog), "txtQuantityComplete").Text));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, dialog);
			}
		}

		/// <summary>
		/// The account utilization register's tracking command (its handler, as an action calls it) opens the job
		/// tracking record of the account's own progress, not that of a cost item under the account.
		/// </summary>
		[Fact]
		public void TheAccountUtilizationsTrackingRecordOpensForAnAccount()
		{
			Job job = LoadCostItemJob();
			AccountUtilization accountUtilization = AccountUtilizationFactory.GetFactory().GetAccountUtilization(job, AccountFactory.GetFactory().GetAccount(job, AccountUid));
			BusinessObjectActionEventArgs args = new BusinessObjectActionEventArgs(null, null, null, InterfaceFlags.Default, job, null, null, new ArrayList { accountUtilization }, null);

			typeof(AccountUtilizationFactoryConsumer).GetMethod("HandleOpenJobTrackingRecord", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(AccountUtilizationFactory.GetFactory().ActionConsumer, new object[] { null, args });

			Form dialog = RecordDialogController.GetVisibleDialog(ProgressItemFactory.GetFactory().GetProgressItem(job, AccountProgressUid));
			try
			{
				Assert.IsType<CostItemTrackingRecordDialog>(dialog);
				Assert.Equal(7.0, double.Parse(Field<TextBox>(dialog, typeof(CostItemTrackingRecordDialog), "txtQuantityComplete").Text));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, dialog);
			}
		}

		/// <summary>
		/// A quote group tag reads its quote lines when the job loads: a group whose priced line is not awarded is
		/// incomplete, a group whose line is awarded is complete, and both are used in quotes.
		/// </summary>
		[Fact]
		public void AQuoteGroupTagListsItsQuoteLines()
		{
			Job job = LoadCostItemJob();
			QuoteGroupTag unawarded = QuoteGroupTagFactory.GetFactory().GetQuoteGroupTag(job, UnawardedTagUid);
			QuoteGroupTag awarded = QuoteGroupTagFactory.GetFactory().GetQuoteGroupTag(job, AwardedTagUid);

			Assert.True(unawarded.IsUtilizedInQuotes);
			Assert.False(unawarded.IsAwarded);
			Assert.True(awarded.IsUtilizedInQuotes);
			Assert.True(awarded.IsAwarded);
		}

		/// <summary>
		/// A cost item opened from its register (as a double click on the register's tree opens it)
		/// shows it, and OK commits a typed description to the cost item.
		/// </summary>
		[Fact]
		public void CostItemRecordDialogFromTheRegisterCommitsTheTypedDescription()
		{
			Job job = LoadCostItemJob();
			CostItem costItem = CostItemFactory.GetFactory().GetBusinessObjects(job).Cast<CostItem>().Single(x => x.Code == "20");

			Form register = DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
			Form dialog = null;
			try
			{
				Field<RegisterController>(register, typeof(CostItemRegisterDialog), "mCostItemRegisterController").OpenBusinessObjects(new ArrayList { costItem });
				dialog = RecordDialogController.GetVisibleDialog(costItem);
				Assert.IsType<CostItemDialog>(dialog);
				TextBox description = Field<CostItemHeaderControl>(dialog, typeof(CostItemRecordForm), "headerMain").txtDescription;
				Assert.Equal("Concrete", description.Text);

				description.Select();
				description.Text = "Concrete walls";
				description.Modified = true; // as typing leaves it
				((Button)dialog.AcceptButton).PerformClick();

				// The value is set by a request on the business object thread.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => costItem.Description == "Concrete walls", 5000));
				Assert.False(dialog.Visible);
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, dialog);
				DialogManager.Instance.CloseDialog(job, register);
			}
		}

		/// <summary>Closing the WBS view raises its closing event once.</summary>
		[Fact]
		public void ClosingTheWbsViewRaisesItsClosingOnce()
		{
			Job job = LoadCostItemJob();
			_ = DialogManager.Instance; // which gives each window its command manager
			WbsViewRegisterDialog view = new WbsViewRegisterDialog();
			view.Init(job, WbsFactory.GetFactory());
			int closings = 0;
			view.Closing += (sender, e) => closings++;

			view.Show();
			view.Close();

			Assert.Equal(1, closings);
		}

		/// <summary>
		/// The Shift / Rate Calculator on a cost item's record, closed with OK, gives the cost item
		/// its calculator's hours per shift, pay hours and days.
		/// </summary>
		[Fact]
		public void ShiftRateCalculatorOkGivesTheCostItemItsCalculatorsShift()
		{
			Job job = LoadCostItemJob();
			CostItem costItem = CostItemFactory.GetFactory().GetCostItem(job, CostItemUids[1]);

			Form register = DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
			Form dialog = null;
			// The command shows the calculator modally: OK as soon as it is shown.
			Timer ok = new Timer { Interval = 50 };
			ok.Tick += (sender, e) => Application.OpenForms.OfType<ShiftRateCalculatorDialog>().FirstOrDefault(x => x.Visible)?.AcceptButton.PerformClick();
			ok.Start();
			try
			{
				Field<RegisterController>(register, typeof(CostItemRegisterDialog), "mCostItemRegisterController").OpenBusinessObjects(new ArrayList { costItem });
				dialog = RecordDialogController.GetVisibleDialog(costItem);

				((HDBaseForm)dialog).ActionManager.DoAction("CostItemRecToolsShiftRateCalculator", InterfaceFlags.Menu);

				Assert.Equal(10.0, costItem.HoursPerShift);
				Assert.Equal(12.0, costItem.DefaultPayHours);
				Assert.Equal(1.0, costItem.DaysPerPeriod);
			}
			finally
			{
				ok.Dispose();
				DialogManager.Instance.CloseDialog(job, dialog);
				DialogManager.Instance.CloseDialog(job, register);
			}
		}
	}
}
