/*
 * Checks that DialogManager opens the record window named by a role and the register window named
 * by RoleFactory, and that asking again while one is open returns that same window. A lazily built
 * job with one role is made by feeding stored rows through BusinessObjectManager.HandleJobLoaded.
 * The job is built once per process and shared by both tests.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.JobServices.Tests
{
	/// <summary>
	/// DialogManager opening the record and register windows of the roles of a job: the window is
	/// the one the business object / factory names, and a window already open is brought forward.
	/// </summary>
	public class DialogManagerTests
	{
		/// <summary>
		/// mLock guards the one-time build of mJob, since xUnit may run test classes in parallel.
		/// </summary>
		private static readonly object mLock = new object();
		private static Job mJob;

		/// <summary>
		/// A job ("Bridge-101", a row of BidMaster's Jobs table) loaded with one role, as the load
		/// path hands stored rows to BusinessObjectManager.HandleJobLoaded.
		/// </summary>
		private static Job JobWithRole
		{
			get
			{
				lock (mLock)
				{
					if (mJob == null)
					{
						JobTestEnvironment.StartRequests();
						// The start-up's factories these windows need, once per process (other tests start some).
						if (ExcelLinkFactory.GetFactory().TableName == null)
							ExcelLinkFactory.Initialize();
						if (RoleFactory.GetFactory().TableName == null)
							RoleFactory.Initialize();
						if (UserAccountRoleAssignmentFactory.GetFactory().TableName == null)
							UserAccountRoleAssignmentFactory.Initialize();
						// The job row is loaded into the BidMaster job first, and "Bridge-101" is
						// then looked up through JobFactory, so its role can be loaded under it.
						Load(JobTestEnvironment.BidMasterJob, JobFactory.GetFactory(), "Code", "Bridge-101", "AppVersion", AppConfiguration.CurrentVersion,
							"UniqueIdentifier", Guid.NewGuid(), "IsTempJob", false, "IsTemplate", false);
						Job job = JobFactory.GetFactory().GetJob("Bridge-101");
						Load(job, RoleFactory.GetFactory(), "RoleName", "Estimator");
						mJob = job;
					}
					return mJob;
				}
			}
		}

		/// <summary>
		/// Builds one stored row for the factory's table and loads it into the job as unchanged.
		/// columnsAndValues alternates column name and value and must have an even length. For
		/// example, ("RoleName", "Estimator") sets the RoleName slot to "Estimator".
		/// </summary>
		private static void Load(Job job, BusinessObjectFactory factory, params object[] columnsAndValues)
		{
			object[] values = new object[factory.GetNumberOfColumns()];
			// Columns whose index falls outside the row are skipped; every other slot starts at
			// its default value.
			foreach (ColumnInfo info in factory.ColumnInfos)
				if (info.mColumnIndex >= 0 && info.mColumnIndex < values.Length)
					values[info.mColumnIndex] = info.DefaultValue;
			// Each row gets a fresh UID, so that repeated loads do not share an identity.
			values[factory.GetColumnInfo("UID").mColumnIndex] = Guid.NewGuid();
			for (int i = 0; i < columnsAndValues.Length; i += 2)
				values[factory.GetColumnInfo((string)columnsAndValues[i]).mColumnIndex] = columnsAndValues[i + 1];
			StoredJobState state = new StoredJobState(job.Code, false, false);
			state.SetBusinessObjectValues(factory.TableName, new ArrayList { new BusinessObjectDataState(values, BusinessObjectState.Unchanged, null) });
			BusinessObjectManager.Instance.HandleJobLoaded(job, new CompleteJobState(state, null));
		}

		[Fact]
		public void RecordDialogIsTheOneTheObjectNamesAndAnOpenOneIsBroughtForwardUntilClosed()
		{
			Job job = JobWithRole;
			Role role = (Role)RoleFactory.GetFactory().GetBusinessObjects(job)[0];

			Form dialog = DialogManager.Instance.ShowRecordDialog(job, new ArrayList { role });
			try
			{
				Assert.IsType(role.GetRecordDialogType(), dialog);
				Assert.True(dialog.Visible);
				Assert.Equal("Estimator", dialog.Controls.Find("txtName", true).Single().Text);
				// A second request for the same role returns the open window rather than a new
				// one.
				Assert.Same(dialog, DialogManager.Instance.ShowRecordDialog(job, new ArrayList { role }));

				dialog.Close();
				// DoEvents lets the close be processed, so the window is disposed and the manager
				// forgets it before the reopen.
				Application.DoEvents();
				Assert.True(dialog.IsDisposed);
				Form reopened = DialogManager.Instance.ShowRecordDialog(job, new ArrayList { role });
				Assert.NotSame(dialog, reopened);
				Assert.True(reopened.Visible);
				reopened.Close();
			}
			finally
			{
				// The first window is disposed here even if an assertion fails; Dispose on a form
				// that is already disposed does nothing.
				dialog.Dispose();
			}
		}

		[Fact]
		public void RegisterDialogIsTheOneTheFactoryNamesAndAnOpenOneIsBroughtForwardUntilClosed()
		{
			Job job = JobWithRole;
			RoleFactory factory = RoleFactory.GetFactory();

			Form register = DialogManager.Instance.ShowRegisterDialog(job, factory);
			try
			{
				Assert.IsType(factory.GetRegisterDialogType(), register);
				Assert.True(register.Visible);
				Assert.Same(register, DialogManager.Instance.GetRegisterDialog(job, factory));
				Assert.Same(register, DialogManager.Instance.ShowRegisterDialog(job, factory));

				register.Close();
				Application.DoEvents();
				// Once closed, the register window is no longer known to the manager, so showing
				// it again builds a new form.
				Assert.Null(DialogManager.Instance.GetRegisterDialog(job, factory));
				Form reopened = DialogManager.Instance.ShowRegisterDialog(job, factory);
				Assert.NotSame(register, reopened);
				reopened.Close();
			}
			finally
			{
				register.Dispose();
			}
		}
	}
}
