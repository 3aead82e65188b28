/*
 * Record dialog for quote group tags that binds text and status fields and hosts a scope item grid
 * driven by a child RegisterController. Whenever the dialog controller's selection changes, the
 * scope grid is created or refiltered for a single selected tag, and disabled for an empty or
 * multiple selection. New item rows are disallowed when the tag is used in quotes whose items have
 * commitments, rechecked on factory refresh requests. Static handlers indent the condition columns
 * and draw a caret in the one that applies.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.UserInterface;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;


namespace TalvoNix.JobServices.GUI
{
	public class QuoteGroupTagRecordDialog : QuoteGroupTagRecordForm, IRecordDialog
	{
		public QuoteGroupTagRecordDialog()
		{
		}

		public void Init(RecordDialogController controller)
		{
			// Only the first call wires everything; the initial HandleBusinessObjectsSet call runs
			// with the current selection before the bindings are made.
			if (mDialogController == null)
			{
				mDialogController = controller;
				mDialogController.BusinessObjectsSet += this.HandleBusinessObjectsSet;
				HandleBusinessObjectsSet(null, null);

				mDialogController.BindControlToProperty(txtDescription, "Description");
				mDialogController.BindControlToProperty(lblAwardStatus, "AwardStatus");
				mDialogController.BindControlToProperty(chkReviewed, "IsReviewed");
				mDialogController.BindControlToProperty(lblLastReviewed, "LastReviewed");
				mDialogController.BindControlToProperty(lblQuoteLastChanged, "QuoteLastChanged");

				mDialogController.BindControlToProperty(txtUserDefined1, "UserDefined1", lblUserDefined1);
				mDialogController.BindControlToProperty(txtUserDefined2, "UserDefined2", lblUserDefined2);
				mDialogController.BindControlToProperty(txtUserDefined3, "UserDefined3", lblUserDefined3);

				gridScopeItems.PrimaryView.PostDrawRowCell += HandleScopeItemPostDrawRowCell;
				var gridView = (GridView)gridScopeItems.PrimaryView;
				gridView.CustomColumnDisplayText += HandleScopeItemCustomColumnDisplayText;

				QuoteGroupScopeItemFactory.GetFactory().RefreshUIRequested += HandleRefreshUIRequested;
			}
		}

		private void HandleBusinessObjectsSet(object sender, EventArgs e)
		{
			var selection = mDialogController.GetBusinessObjects();
			mIsMultiselect = selection != null && selection.Count > 1;
			// No selection or several tags disables the existing scope grid and filters it on a
			// null group; before the grid controller exists nothing happens.
			if (selection == null || selection.Count == 0 || mIsMultiselect)
			{
				// disable scope items
				if (mScopeRegisterController != null)
				{
					mScopeRegisterController.GridControl.Enabled = false;
					mScopeRegisterController.SetDefaultFilter("QuoteGroupUID", (BusinessObject)null);
				}
			}
			else
			{
				var quoteGroup = selection[0] as QuoteGroupTag;
				// The first single selection creates the scope controller and registers it as a
				// child of the dialog's undo controller; later selections only refilter, re-enable
				// and update the new item row.
				if (mScopeRegisterController == null)
				{
					mScopeRegisterController = new RegisterController(mDialogController.Job, this, QuoteGroupScopeItemFactory.GetFactory(),
						gridScopeItems, selection, false, "QuoteGroupUID", quoteGroup.UID);
					mDialogController.UndoController.AddChildController(mScopeRegisterController);
					UpdateNewItemRow();
				}
				else
				{
					mScopeRegisterController.SetDefaultFilter("QuoteGroupUID", quoteGroup);
					mScopeRegisterController.RecordBusinessObjects = selection;
					mScopeRegisterController.GridControl.Enabled = true;
					UpdateNewItemRow();
				}
			}
		}

		private void HandleRefreshUIRequested(Job job)
		{
			// Refresh requests for other jobs, or after disposal, are ignored.
			if (!IsDisposed && ReferenceEquals(job, mDialogController.Job))
			{
				UpdateNewItemRow();
			}
		}

		private void UpdateNewItemRow()
		{
			if (IsHDDisposed || mScopeRegisterController == null || mScopeRegisterController.IsHDDisposed)
			{
				return;
			}

			// Queues itself on the GUI thread and returns; the queued call repeats the disposal
			// checks first.
			if (GuiThreadInvoker.InvokeRequired)
			{
				GuiThreadInvoker.BeginInvoke(new Action(UpdateNewItemRow));
				return;
			}

			bool isAllowNewItemRows = true;

			// Only a single enabled selection is checked, e.g. a tag used in quotes where any
			// quote item has commitments loses its new item row, otherwise the row is allowed.
			if (mScopeRegisterController.GridControl.Enabled && mScopeRegisterController.RecordBusinessObjects?.Count == 1)
			{
				var quoteGroup = (QuoteGroupTag)mScopeRegisterController.RecordBusinessObjects[0];
				if (quoteGroup.IsUtilizedInQuotes)
				{
					isAllowNewItemRows = !quoteGroup.GetQuoteItems().Any(i => i.HasCommitments);
				}
			}

			mScopeRegisterController.AllowNewItemRow = isAllowNewItemRows;
		}

		public override void HDDispose()
		{
			// Unhooks both events so neither source calls into the disposed dialog.
			mDialogController.BusinessObjectsSet -= this.HandleBusinessObjectsSet;
			QuoteGroupScopeItemFactory.GetFactory().RefreshUIRequested -= HandleRefreshUIRequested;

			base.HDDispose();
		}

		public static void HandleScopeItemCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			var gridView = (GridViewEx)sender;
			var rowHandle = gridView.GetRowHandle(e.ListSourceRowIndex);
			// Prefixes four spaces to condition amount and percent text on scope item rows,
			// leaving room for the caret drawn by the post-draw handler; the StartsWith check
			// stops repeated calls adding more.
			if (e.Column != null && gridView.GetRow(rowHandle) is QuoteGroupScopeItem)
			{
				var column = e.Column.FieldName;
				if (column == "ConditionAmount" || column == "ConditionPercent")
				{
					if (e.DisplayText != null && !e.DisplayText.StartsWith("    "))
					{
						e.DisplayText = "    " + e.DisplayText;
					}
				}
			}
		}

		public static void HandleScopeItemPostDrawRowCell(GridViewEx sender, GridViewEx.PostDrawRowCellEventArgs e)
		{
			if (e.CellInfo?.Column != null)
			{
				var scopeItem = sender.GetRow(e.CellInfo.RowHandle) as QuoteGroupScopeItem;

				if (scopeItem != null)
				{
					string column = e.CellInfo.Column.FieldName;
					// The caret marks the column in use: ConditionPercent for percent items,
					// ConditionAmount otherwise.
					var isNormalContext = !scopeItem.IsPercent && column == "ConditionAmount";
					var isPercentContext = scopeItem.IsPercent && column == "ConditionPercent";
					if (isPercentContext || isNormalContext)
					{
						e.DrawArgs.Graphics.DrawString(mCaretString, mCaretFont, mCaretBrush, e.CellInfo.Bounds);
					}
				}
			}
		}

		// Member Variables
		private RecordDialogController mDialogController;
		private RegisterController mScopeRegisterController;

		private bool mIsMultiselect;
		/// <summary>
		/// Caret drawing resources are static, created once and shared by every dialog.
		/// </summary>
		private static Brush mCaretBrush = Brushes.Black;
		private static string mCaretString = "►";
		private static Font mCaretFont = new Font("Courier New", 12);
	}
}
