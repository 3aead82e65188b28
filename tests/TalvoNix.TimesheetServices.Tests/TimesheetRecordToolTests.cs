using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.TimesheetServices.Tests
{
	/// <summary>
	/// The timesheet record window opened as the program opens a record (DialogManager) on a
	/// timesheet of the library job, loaded from its stored state with the start-up's factories.
	/// </summary>
	public class TimesheetRecordToolTests
	{
		private static readonly object mLock = new object();
		private static bool mStarted;

		private static void StartFactories()
		{
			Start();
			lock (mLock)
			{
				if (mStarted)
					return;
				// The start-up's factories that a timesheet reads (015 ApplicationInitializer's order).
				ExcelLinkFactory.Initialize();
				PublishedJobFactory.Initialize();
				PublishedCostItemFactory.Initialize();
				UserTagFactory.Initialize();
				UnitOfMeasureFactory.Initialize();
				CurrencyFactory.Initialize();
				PayrollCodeFactory.Initialize();
				WeatherTagFactory.Initialize();
				TimesheetStatusFactory.Initialize();
				TimesheetItemCurrencyFactory.Initialize();
				if (TimesheetFactory.GetFactory().TableName == null)
					TimesheetFactory.Initialize();
				TimesheetDetailFactory.Initialize();
				TimesheetExpenseFactory.Initialize();
				TimesheetExpenseDetailFactory.Initialize();
				EmployeeTimeFactory.Initialize();
				CostItemProgressFactory.Initialize();
				FactoryFactory.Initialize();
				FieldFactory.Initialize();
				// The program's actions, as its start registers them.
				new TalvoNix.MainInterface.ActionInitializer().Initialize();
				mStarted = true;
			}
		}


		public static Job LoadWork(Hashtable rows)
		{
			return LoadJob(Job.LibraryJobCode, rows);
		}

		/// <summary>
		/// The timesheets' register in the Factories table, with a field for each of its user tag columns.
		/// </summary>
		private static void AddRegisterRows(Hashtable rows)
		{
			Guid register = Guid.NewGuid();
			rows.Add(FactoryFactory.GetFactory().TableName, new[] { Row(FactoryFactory.GetFactory(), register, "TableName", TimesheetFactory.GetFactory().FactoryForUserTags.TableName, "HasTags", true) });
			rows.Add(FieldFactory.GetFactory().TableName, TimesheetFactory.GetFactory().ColumnInfos.Cast<ColumnInfo>().Where(x => x.Factory is UserTagFactory)
				.Select(x => Row(FieldFactory.GetFactory(), Guid.NewGuid(), "FactoryUID", register, "FieldName", x.mColumnName)).ToArray());
		}

		/// <summary>
		/// Clear Hours, from the record window's menu, sets the standard, overtime and double time
		/// hours of every employee time of the timesheet to zero.
		/// </summary>
		[Fact]
		public void ClearHoursFromTheMenuZeroesTheTimesheetsHours()
		{
			StartFactories();
			Guid timesheet = Guid.NewGuid(), detail = Guid.NewGuid(), progress = Guid.NewGuid(), employee = Guid.NewGuid(), time = Guid.NewGuid();
			Hashtable rows = new Hashtable
			{
				// A timesheet with one employee, who worked 8 + 2 + 1 hours on one cost item.
				{ ActualResourceFactory.GetFactory().TableName, new[] { Row(ActualResourceFactory.GetFactory(), employee, "Name", "Ann Lee", "ActualResourceType", (int)ActualResourceTypes.Employee) } },
				{ TimesheetFactory.GetFactory().TableName, new[] { Row(TimesheetFactory.GetFactory(), timesheet, "TimesheetNumber", 1.0, "PeriodStart", new DateTime(2026, 5, 4), "PeriodEnd", new DateTime(2026, 5, 4)) } },
				{ TimesheetDetailFactory.GetFactory().TableName, new[] { Row(TimesheetDetailFactory.GetFactory(), detail, "TimesheetUID", timesheet, "ActualResourceUID", employee) } },
				{ CostItemProgressFactory.GetFactory().TableName, new[] { Row(CostItemProgressFactory.GetFactory(), progress, "TimesheetUID", timesheet,
					"JobCode", "Road-202", "PhaseCode", "10", "Description", "Excavation", "IsCostItem", true) } },
				{ EmployeeTimeFactory.GetFactory().TableName, new[] { Row(EmployeeTimeFactory.GetFactory(), time, "TimesheetUID", timesheet,
					"TimesheetDetailUID", detail, "CostItemProgressUID", progress, "Hours", 8.0, "Hours2", 2.0, "Hours3", 1.0) } },
			};
			AddRegisterRows(rows);
			// Loaded on the business object thread, as the program does.
			Job job = (Job)BusinessObjectRequestManager.RequestLocalWork(null, typeof(TimesheetRecordToolTests), false, nameof(LoadWork), null, rows);
			Timesheet sheet = TimesheetFactory.GetFactory().GetTimesheet(job, timesheet);
			// Its rows above stand for the children that the library database hands over when the
			// timesheet is opened (LoadTimesheetChildren).
			typeof(Timesheet).GetProperty("AreChildrenLoaded").SetValue(sheet, true);
			EmployeeTime employeeTime = (EmployeeTime)EmployeeTimeFactory.GetFactory().GetBusinessObject(job, time);

			Form dialog = DialogManager.Instance.ShowRecordDialog(job, new ArrayList { sheet });
			try
			{
				Assert.Equal(8.0, employeeTime.Hours);
				((HDBaseForm)dialog).ActionManager.DoAction("ClearHours", InterfaceFlags.Menu);

				// The hours are set by a request on the business object thread.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => employeeTime.Hours == 0.0, 5000));
				Assert.Equal(0.0, employeeTime.Hours2);
				Assert.Equal(0.0, employeeTime.Hours3);
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, dialog);
			}
		}

		/// <summary>
		/// Set Status Submit, from the record window's menu, gives the timesheet the Submitted status.
		/// </summary>
		[Fact]
		public void SetStatusSubmitFromTheMenuSubmitsTheTimesheet()
		{
			StartFactories();
			Guid timesheet = Guid.NewGuid(), submitted = Guid.NewGuid();
			Hashtable rows = new Hashtable
			{
				{ TimesheetStatusFactory.GetFactory().TableName, new[] { Row(TimesheetStatusFactory.GetFactory(), submitted, "Description", TimesheetStatus.Submitted) } },
				{ TimesheetFactory.GetFactory().TableName, new[] { Row(TimesheetFactory.GetFactory(), timesheet, "TimesheetNumber", 2.0, "PeriodStart", new DateTime(2026, 5, 4), "PeriodEnd", new DateTime(2026, 5, 4)) } },
			};
			AddRegisterRows(rows);
			Job job = (Job)BusinessObjectRequestManager.RequestLocalWork(null, typeof(TimesheetRecordToolTests), false, nameof(LoadWork), null, rows);
			Timesheet sheet = TimesheetFactory.GetFactory().GetTimesheet(job, timesheet);
			typeof(Timesheet).GetProperty("AreChildrenLoaded").SetValue(sheet, true);

			Form dialog = DialogManager.Instance.ShowRecordDialog(job, new ArrayList { sheet });
			try
			{
				((HDBaseForm)dialog).ActionManager.DoAction("SetStatusSubmit", InterfaceFlags.Menu);

				// The status is set by a request on the business object thread. The request then saves
				// the timesheet to the library database, which is not here: that save fails after the
				// status is set and stops the business object thread for the rest of this process.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => sheet.TimesheetStatusUID == submitted, 5000));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, dialog);
			}
		}
	}
}
