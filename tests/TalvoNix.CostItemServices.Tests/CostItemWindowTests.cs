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
		private static Job LoadCostItemJob()
		{
			Start();
			lock (typeof(CostItemWindowTests))
			{
				if (mJob != null)
					return mJob;
				ExcelLinkFactory.Initialize();
				InputControlFactory.Initialize();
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
				TalvoNix.PayItemServices.Budget.CostItemBudgetItemFactory.Initialize();
				QuoteResourceItemFactory.Initialize();
				QuoteCostItemFactory.Initialize();
				TalvoNix.CostItemServices.BenchmarkServices.CostItemBenchmarkFactory.Initialize();
				TalvoNix.CostItemServices.BenchmarkServices.CostItemDataPointFactory.Initialize();
				TalvoNix.CostItemServices.Parametric.CostItemAssemblyCalculationLinkFactory.Initialize();
				// As the start-up does after the factories: the manager hands a ready job to them (JobReady).
				BusinessObjectManager.Instance.Initialize();
				// The registers ask for the factories' "EditNew" command, which no file of the tree registers.
				ActionRepository.Instance.Add(typeof(TalvoNix.JobServices.GUI.BusinessObjectFactoryActionConsumer), "EditNew", null, InterfaceFlags.Default,
					InterfacePriority.None, "New", null);

				// Every job holds its base alternate, its Detail cost source, Fixed and Roll Up quantity drivers,
				// predefined cost curves and cost segments, and its stored cost items (under the
				// root item, WBS 0) point at them.
				Guid alternate = Guid.NewGuid(), detail = Guid.NewGuid(), fixedDriver = Guid.NewGuid(), linear = Guid.NewGuid(), overhead = Guid.NewGuid(), each = Guid.NewGuid(), root = Guid.NewGuid();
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
					{ "PBSItems", new[] { Row(PBSItemFactory.GetFactory(), Guid.NewGuid(), "PredefinedID", (int)PBSItemFactory.PredefinedID.TargetPrice) } },
					{ "CostItems", CostItems.Select((x, i) => new object[] { Guid.NewGuid(), x[0], x[1], (i + 1).ToString(), root })
						.Prepend(new object[] { root, "", "Job", "0", Guid.Empty })
						.Select(x => Row(CostItemFactory.GetFactory(), (Guid)x[0], "Code", x[1], "Description", x[2], "WbsCode", x[3], "ParentUID", x[4],
						"AlternateUID", alternate, "CostSourceUID", detail, "QuantityDriverUID", fixedDriver,
						"DefaultCostCurveUID", linear, "CostSegmentUID", overhead, "UnitOfMeasureUID", each, "IsCBSItem", true)).ToArray() },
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

		private static object[] Row(BusinessObjectFactory factory, Guid uid, params object[] nameAndValue)
		{
			object[] values = NewRow(factory, uid);
			for (int i = 0; i < nameAndValue.Length; i += 2)
				Set(factory, values, (string)nameAndValue[i], nameAndValue[i + 1]);
			return values;
		}

		private static T Field<T>(object owner, Type declaringType, string name)
		{
			return (T)declaringType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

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
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, register);
			}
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
	}
}
