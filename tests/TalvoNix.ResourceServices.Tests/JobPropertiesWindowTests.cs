using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.ResourceServices.Tests
{
	public class JobPropertiesWindowTests
	{
		/// <summary>
		/// The schedule login factory names its editing window by type and assembly name; the window
		/// is opened as DialogManager opens a register (created, Init with the job and factory,
		/// shown) and lists the job's schedule logins. OK after a login changed asks for the plug
		/// days of the job to be calculated again.
		/// </summary>
		[Fact]
		public void JobPropertiesWindowOpensFromTheScheduleLoginFactoryWithTheJobsLogins()
		{
			ScheduleLoginFactory factory = ScheduleLoginFactory.GetFactory();
			Start();
			object[] login = NewRow(factory, Guid.NewGuid());
			Set(factory, login, "DatabaseName", "Road");
			Set(factory, login, "UserName", "planner");
			Job job = LoadJob("Sched-1", new Hashtable { { "ScheduleLogins", new[] { login } } });

			Type dialogType = factory.GetRegisterDialogTypeForEditing();
			Assert.Equal(typeof(JobPropertiesDialog), dialogType);
			Form dialog = (Form)Activator.CreateInstance(dialogType);
			((IRegisterDialog)dialog).Init(job, factory);
			Job recalculated = null;
			Action<Job> listener = j => recalculated = j;
			JobPropertiesDialog.RecalculatePlugDays += listener;
			try
			{
				dialog.Show();
				GridViewEx view = ((GridControlEx)typeof(JobPropertiesDialog).GetField("gridScheduleLogins", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PrimaryView;
				Assert.Equal(new[] { "Road planner" }, Enumerable.Range(0, view.RowCount)
					.Select(i => view.GetRowCellValue(i, "DatabaseName") + " " + view.GetRowCellValue(i, "UserName")).ToArray());

				ScheduleLogin scheduleLogin = (ScheduleLogin)factory.GetBusinessObjects(job).Cast<BusinessObject>().Single();
				BusinessObjectRequestManager.RequestWorkOnProperty(new[] { job }, scheduleLogin, "Comment", "Night shift");
				((Button)dialog.AcceptButton).PerformClick();
				Assert.Same(job, recalculated);
			}
			finally
			{
				JobPropertiesDialog.RecalculatePlugDays -= listener;
				dialog.Dispose();
			}
		}
	}
}
