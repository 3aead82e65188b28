using System;
using System.Collections;
using System.Windows.Forms;

using DevExpress.XtraPrinting;

using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Prints a register (a grid or a tree list) as it is shown, straight to the printer or to the
	/// print preview, with the job code, the report title and the job description in the page
	/// header. The shared Instance serves any register grid through the print commands; an instance
	/// made for one control prints that control.
	/// </summary>
	public class DirectReportPrintManager : IActionConsumer
	{
		public static readonly DirectReportPrintManager Instance = new DirectReportPrintManager();

		private readonly Control mControl;
		private readonly string mJobCode;
		private readonly string mJobDescription;
		private readonly string mTitle;

		private DirectReportPrintManager()
		{
		}

		/// <summary>
		/// A print manager for one control, with the header it prints.
		/// </summary>
		public DirectReportPrintManager(Control control, string jobCode, string jobDescription, string title)
		{
			mControl = control;
			mJobCode = jobCode;
			mJobDescription = jobDescription;
			mTitle = title;
		}

		public void PrintReport(Control control, string jobCode, string jobDescription, string title)
		{
			using (PrintableComponentLink link = CreateLink(control, jobCode, jobDescription, title))
			{
				link.CreateDocument();
				link.Print();
			}
		}

		public void PreviewReport(Control control, string jobCode, string jobDescription, string title)
		{
			using (PrintableComponentLink link = CreateLink(control, jobCode, jobDescription, title))
			{
				link.CreateDocument();
				link.ShowPreviewDialog();
			}
		}

		private static PrintableComponentLink CreateLink(Control control, string jobCode, string jobDescription, string title)
		{
			PrintableComponentLink link = new PrintableComponentLink(new PrintingSystem());
			link.Component = (IPrintable)control;
			PageHeaderFooter header = new PageHeaderFooter();
			header.Header.Content.AddRange(new[] { jobCode ?? string.Empty, title ?? string.Empty, jobDescription ?? string.Empty });
			link.PageHeaderFooter = header;
			return link;
		}

		/// <summary>
		/// The print commands ("PrintReport"/"FilePrint" prints, "PreviewReport"/"FilePrintPreview"
		/// previews) on the control of this instance, or on the register grid of the command.
		/// </summary>
		private void HandlePrintAction(object sender, ActionEventArgs e)
		{
			Control control = mControl;
			string jobCode = mJobCode;
			string jobDescription = mJobDescription;
			string title = mTitle;

			BusinessObjectActionEventArgs args = e as BusinessObjectActionEventArgs;
			if (control == null && args != null)
			{
				control = args.Grid;
				if (args.Job != null)
				{
					jobCode = args.Job.ReadableCode;
					jobDescription = args.Job.Description;
				}
				title = ActionDestinationRepository.Instance.GetDescription(e.ParentForm);
			}
			if (control == null)
			{
				return;
			}

			switch (e.Action.Identifier)
			{
				case "PrintReport":
				case "FilePrint":
					PrintReport(control, jobCode, jobDescription, title);
					break;
				case "PreviewReport":
				case "FilePrintPreview":
					PreviewReport(control, jobCode, jobDescription, title);
					break;
			}
		}

		#region IActionConsumer

		public bool IsFocusRequired
		{
			get { return false; }
		}

		public bool IsActionAvailable(Action action)
		{
			return true;
		}

		public bool IsActionVisible(Action action, ActionEventArgs e)
		{
			return action.IsVisible;
		}

		/// <summary>
		/// Printing needs something to print: this instance's control or the command's grid.
		/// </summary>
		public bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			return action.IsParent || mControl != null || (e as BusinessObjectActionEventArgs)?.Grid != null;
		}

		public Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
		{
			return null;
		}

		#endregion
	}
}
