/*
 * UI tests that open the program's job windows, through DialogManager or the dialogs' own Init,
 * against the BidMaster that WindowTestEnvironment loads once and all tests here share. The tests
 * read the windows' private controls through reflection. Because the job and its statuses are
 * shared, each test changes only its own status or just reads. Dialogs opened through
 * DialogManager are closed in finally blocks so none stays open for the next test. Saves go
 * through LocalServerProxy, which refuses the server's requests, so the commit test expects that
 * refusal as the end of the path.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices.BenchmarkServices.GUI;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.JobServices.Windows.Tests
{
	/// <summary>
	/// The job windows opened as the program opens them (DialogManager, the dialogs' own Init) on
	/// the BidMaster job loaded from its stored state.
	/// </summary>
	public class WindowTests
	{
		/// <summary>
		/// Type.GetField with NonPublic does not find private fields declared on a base type. The
		/// caller therefore names the type that declares the field, which is often a base form of
		/// the dialog.
		/// </summary>
		private static T Field<T>(object owner, Type declaringType, string name)
		{
			return (T)declaringType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		[Fact]
		public void JobRegisterListsTheJobsOfTheBidMaster()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;

			// The factory passed decides which register DialogManager builds; for JobFactory the
			// test expects a JobRegisterDialog.
			Form register = DialogManager.Instance.ShowRegisterDialog(bidMaster, JobFactory.GetFactory());
			try
			{
				Assert.IsType<JobRegisterDialog>(register);
				GridViewEx view = Field<GridControlEx>(register, typeof(StandardRegisterForm), "gridControl").PrimaryView;
				// The codes are sorted before comparing because the grid's row order is not under
				// test; JobCodes is already in sorted order.
				string[] codes = Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "Code")).OrderBy(x => x).ToArray();
				Assert.Equal(WindowTestEnvironment.JobCodes, codes);
			}
			finally
			{
				// Closes the register even when an assertion fails, because the later tests share
				// the window environment.
				DialogManager.Instance.CloseDialog(bidMaster, register);
			}
		}

		/// <summary>
		/// The attachments register opened for two objects lists the attachments of either.
		/// </summary>
		[Fact]
		public void AttachmentRegisterForTwoObjectsListsTheAttachmentsOfEither()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;
			AttachmentFactory factory = AttachmentFactory.GetFactory();
			BusinessObject[] statuses = JobStatusFactory.GetFactory().GetBusinessObjects(bidMaster).Cast<BusinessObject>().ToArray();
			ConstructorInfo constructor = typeof(Attachment).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
				new[] { typeof(Job), typeof(object[]), typeof(AttachmentFactory) }, null);
			// Creates one attachment per status and one for the job Bridge-101. Each attachment is
			// built in the BidMaster job, the same job the dialog's Init is given below.
			foreach (BusinessObject owner in statuses.Append(JobFactory.GetFactory().GetJob(WindowTestEnvironment.JobCodes[0])))
			{
				object[] values = WindowTestEnvironment.NewRow(factory, Guid.NewGuid());
				values[factory.GetColumnInfo("BusinessObjectUID").mColumnIndex] = owner.UID;
				constructor.Invoke(new object[] { bidMaster, values, factory });
			}

			using (AttachmentRegisterDialog dialog = new AttachmentRegisterDialog())
			{
				// Set before Init so the filter holds only the statuses. The job's attachment must
				// then be left out, and the rows' owners must match the status uids exactly.
				typeof(AttachmentRegisterDialog).GetField("mFilterObjects", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, statuses);
				dialog.Init(bidMaster, factory);
				GridViewEx view = Field<GridControlEx>(dialog, typeof(AttachmentRegisterForm), "grid").PrimaryView;

				Assert.Equal(statuses.Select(x => x.UID).OrderBy(x => x),
					Enumerable.Range(0, view.RowCount).Select(i => ((Attachment)view.GetRow(i)).BusinessObjectUID).OrderBy(x => x));
			}
		}

		/// <summary>
		/// OK commits the typed description into the status; the dialog's commit handler then saves
		/// the BidMaster, whose save request is the server's (its StoredJobStateManager writes to
		/// SQL Server), and that is where it stops here.
		/// </summary>
		[Fact]
		public void JobStatusRecordDialogCommitsTheTypedDescriptionAndSavesTheBidMaster()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;
			// Uses the Tendering status while the cancel test uses Won, so neither test disturbs
			// the other's value.
			JobStatus status = JobStatusFactory.GetFactory().GetBusinessObjects(bidMaster).Cast<JobStatus>().First(x => x.Description == "Tendering");

			Form dialog = DialogManager.Instance.ShowRecordDialog(bidMaster, new ArrayList { status });
			try
			{
				Assert.IsType<JobStatusRecordDialog>(dialog);
				TextBox description = Field<TextBox>(dialog, typeof(JobStatusForm), "txtDescription");
				Assert.Equal("Tendering", description.Text);

				// The box is focused first and Modified is set, so leaving the box or pressing OK
				// treats the text as a typed change.
				description.Select();
				description.Text = "Tender lost";
				description.Modified = true; // as typing leaves it
				// Counted before the click so that Skip below picks up only the requests this
				// click sends.
				int serverRequests = LocalServerProxy.ServerRequests.Count;
				// The click sends the save request to LocalServerProxy. No local consumer takes
				// it, so the proxy records it and a NotSupportedException comes back out of the
				// click.
				NotSupportedException refused = Assert.Throws<NotSupportedException>(() => ((Button)dialog.AcceptButton).PerformClick());

				// The value is set by a request on the business object thread.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => status.Description == "Tender lost", 5000));
				Assert.Contains("SaveJobRequest", refused.Message);
				// Single requires exactly one new server request, and that request must name the
				// BidMaster's code as JobCode.
				Assert.Equal(BidMaster.StaticCode, LocalServerProxy.ServerRequests.Skip(serverRequests).Single().GetDataValue("JobCode"));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(bidMaster, dialog);
			}
		}

		[Fact]
		public void CancelInTheRecordDialogRestoresTheTypedChange()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;
			JobStatus status = JobStatusFactory.GetFactory().GetBusinessObjects(bidMaster).Cast<JobStatus>().First(x => x.Description == "Won");

			Form dialog = DialogManager.Instance.ShowRecordDialog(bidMaster, new ArrayList { status });
			TextBox description = Field<TextBox>(dialog, typeof(JobStatusForm), "txtDescription");
			description.Select();
			description.Text = "Won twice";
			description.Modified = true;
			((Button)dialog.CancelButton).Select(); // leaving the box writes the value

			// The typed value reaches the status asynchronously. Only after it has arrived does
			// Cancel have a change to undo, and Cancel must then bring back Won.
			Assert.True(System.Threading.SpinWait.SpinUntil(() => status.Description == "Won twice", 5000));
			((Button)dialog.CancelButton).PerformClick();

			Assert.Equal("Won", status.Description);
		}

		[Fact]
		public void ServerOperationStatusDialogShowsTheProgressOfAnOperation()
		{
			WindowTestEnvironment.BidMasterJob.ToString();
			Guid requestUid = Guid.NewGuid();

			// Built without its two constructor arguments. AddStatus adds a row, and UpdateStatus
			// with the same request uid changes that row's status text.
			using (BenchmarkStatusDialog dialog = new BenchmarkStatusDialog(null, null))
			{
				dialog.Show();
				dialog.AddStatus(new StatusInfo(requestUid, Guid.Empty, "Road-202", "Refreshing benchmarks"));
				dialog.UpdateStatus(requestUid, "50%");

				ListView list = Field<ListView>(dialog, typeof(ServerOperationStatusDialog), "lvwStatus");
				Assert.True(dialog.IsVisible);
				// The subitems come out as the status text first, then the job code, then the
				// operation's description.
				Assert.Equal(new[] { "50%", "Road-202", "Refreshing benchmarks" },
					list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text).ToArray());
			}
		}

		/// <summary>
		/// The options dialog opens when the database cannot be reached (its sections that read the
		/// BidMaster are disabled, the timesheet week starts on Sunday) and shows a section when its
		/// node is chosen.
		/// </summary>
		[Fact]
		public void OptionsDialogOpensWithoutTheDatabaseAndShowsTheChosenSection()
		{
			WindowTestEnvironment.BidMasterJob.ToString();
			// The window environment's DataAccessManager.Initialize failed for want of a database.
			// The network is therefore not alive, and the dialog takes its offline path.
			Assert.False(TalvoNix.DataAccess.DataAccessManager.IsNetworkAlive);

			using (OptionsDialogEx dialog = new OptionsDialogEx())
			{
				dialog.Show();
				OptionsDecimalPrecisionControl precision = Field<OptionsDecimalPrecisionControl>(dialog, typeof(OptionsDialogEx), "mOptionsDecimalPrecisionControl");
				Assert.Equal(TalvoNix.UtilityServices.Configuration.AppConfiguration.Instance.QuantityPrecision.ToString(), precision.txtQuantityPrecision.Text);
				Assert.False(Field<OptionsAccountsControl>(dialog, typeof(OptionsDialogEx), "mOptionsAccountsControl").grpAccountCodeSettings.Enabled);
				// DayOfWeek.Sunday is 0, so the week-start box must have its first entry selected.
				Assert.Equal((int)DayOfWeek.Sunday, Field<TimesheetWarehouseSettingsControl>(dialog, typeof(OptionsDialogEx), "mTimesheetWarehouseSettingsControl").cboWeekStartDay.SelectedIndex);

				TreeView categories = Field<TreeView>(dialog, typeof(OptionsFormEx), "tvCategories");
				// Selecting the node by its name should bring the decimal precision section into
				// view.
				categories.SelectedNode = categories.Nodes.Find("tnDecimalPrecision", true).Single();
				Assert.True(precision.Visible);
			}
		}

		[Fact]
		public void OptionsDialogReportsATooLargePrecisionAsAnError()
		{
			WindowTestEnvironment.BidMasterJob.ToString();

			using (OptionsDialogEx dialog = new OptionsDialogEx())
			{
				ValidationResult result = new ValidationResult();
				// ParseValue is private, so it is called through reflection. 99999999999 has
				// eleven digits and lies past int.MaxValue (2147483647), so it comes back as 0
				// with an error added to the result.
				object value = typeof(OptionsDialogEx).GetMethod("ParseValue", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(dialog, new object[] { "99999999999", result, "QuantityPrecision", "Quantity" });

				Assert.Equal(0, value);
				Assert.True(result.ContainsErrors);
			}
		}
	}
}
