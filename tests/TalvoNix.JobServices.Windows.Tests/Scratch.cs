using System;
using System.Diagnostics;
using System.Windows.Forms;
using TalvoNix.JobServices.GUI;
using Xunit;

namespace TalvoNix.JobServices.Windows.Tests
{
	public class Scratch
	{
		internal static void Shot(string name)
		{
			for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
			Process.Start("import", "-window root /tmp/w_" + name + ".png").WaitForExit();
		}

		[Fact]
		public void JobRegister()
		{
			Job bm = WindowTestEnvironment.BidMasterJob;
			object r = BusinessObjectRequestManager.RequestLocalWork(null, JobFactory.GetFactory(), false, "StoreSortedInstancesWork", null, bm);
			Console.WriteLine("r: " + r + " " + (r as Exception));
			Console.WriteLine("jobs: " + JobFactory.GetFactory().GetAllJobCodes().Length);
			Form f = DialogManager.Instance.ShowRegisterDialog(bm, JobFactory.GetFactory());
			Console.WriteLine("form: " + f);
			var rc = (RegisterController)typeof(StandardRegisterDialog).GetField("mRegisterController", System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic).GetValue(f);
			var view = rc.View;
			Console.WriteLine("view: " + view.GetType() + " count=" + ((System.Collections.IList)view).Count);
			foreach (var job in JobFactory.GetFactory().GetAllJobs()) Console.WriteLine(job.Code + " temp=" + job.IsTempJob + " tmpl=" + job.IsTemplate);
			var grid = (TalvoNix.UserInterface.GridControlEx)typeof(StandardRegisterDialog).GetField("gridControl", System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.FlattenHierarchy).GetValue(f);
			Console.WriteLine("cols=" + grid.PrimaryView.Columns.Count + " visible=" + grid.PrimaryView.VisibleColumns.Count + " rows=" + grid.PrimaryView.RowCount);
			for (int i = 0; i < 6; i++) Console.WriteLine(grid.PrimaryView.VisibleColumns[i].FieldName + " = " + grid.PrimaryView.GetRowCellDisplayText(0, grid.PrimaryView.VisibleColumns[i]));
			foreach (DevExpress.XtraGrid.Columns.GridColumn c in grid.PrimaryView.Columns) if (c.FieldName != "Code" && c.FieldName != "Description" && c.FieldName != "IsTemplate") c.Visible = false;
			Shot("jobregister");
			f.Close();
		}
	}
}
namespace TalvoNix.JobServices.Windows.Tests
{
	public class Scratch2
	{
		[Fact]
		public void JobStatusRecord()
		{
			Job bm = WindowTestEnvironment.BidMasterJob;
			var statuses = JobStatusFactory.GetFactory().GetBusinessObjects(bm);
			Console.WriteLine("statuses: " + statuses.Count);
			JobStatus st = (JobStatus)statuses[0];
			Form f = DialogManager.Instance.ShowRecordDialog(bm, new System.Collections.ArrayList { st });
			Console.WriteLine("form: " + f);
			foreach (Control c in f.Controls) Console.WriteLine(" ctl " + c.Name + " " + c.GetType().Name + " " + c.Text);
			var txt = (TextBox)typeof(TalvoNix.UserInterface.JobStatusForm).GetField("txtDescription", System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic).GetValue(f);
			Console.WriteLine("txt parent: " + txt.Parent + " visible=" + txt.Visible);
			Console.WriteLine("txt: " + txt.Text);
			f.Activate(); txt.Select(); Application.DoEvents();
			Console.WriteLine("active: " + f.ActiveControl?.Name + " focused=" + txt.Focused);
			txt.Text = "Tender lost"; txt.Modified = true;
			Scratch.Shot("jobstatus");
			var ctl = (RecordDialogController)typeof(JobStatusRecordDialog).GetField("mController", System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic).GetValue(f);
			Console.WriteLine("ok=" + typeof(RecordDialogController).GetField("mOkButton", System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic).GetValue(ctl) + " dirty=" + ctl.IsRecordDirty);
			((Button)f.AcceptButton).Select(); Application.DoEvents();
			Console.WriteLine("after select dirty=" + ctl.IsRecordDirty + " desc=" + st.Description + " active=" + f.ActiveControl?.Name);
			try { ((Button)f.AcceptButton).PerformClick(); } catch (Exception e) { Console.WriteLine("OK: " + e); }
			Console.WriteLine("desc after: " + st.Description + " dirty=" + st.IsDirty + " bmdirty=" + bm.IsDirty);
		}
	}
}
