using System;
using System.Collections;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the snapshot manager: the grid of jobs with their snapshots as detail rows and,
	/// under it, the OK and Cancel buttons shown in selection mode or by ShowButtons.
	/// </summary>
	public partial class JobSnapshotManagerForm : SelectionRegister, ICaptionController, IActionConsumer {
		public JobSnapshotManagerForm() {
			InitializeComponent();
			SetGridView(gridControl.PrimaryView);
		}

		public GridControlEx GridControl {
			get { return gridControl; }
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}

		/// <summary>
		/// Picking rows shows OK and Cancel and limits the rows to the filter given.
		/// </summary>
		public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter) {
			base.ActivateSelectionMode(allowMultiSelect, filter);
			SetSelectionHiddenFilter();
			ShowButtons();
		}

		/// <summary>
		/// Hides the rows of the grid picked from that do not pass the selection filter.
		/// </summary>
		protected virtual void SetSelectionHiddenFilter() {
			if (GridView != null) {
				GridView.HiddenFilter = SelectionFilter;
			}
		}

		/// <summary>
		/// Shows the OK and Cancel buttons under the grid.
		/// </summary>
		public void ShowButtons() {
			pnlButtons.Visible = true;
		}

		public virtual bool IsFocusRequired {
			get { return true; }
		}

		public virtual bool IsActionAvailable(Action action) {
			return true;
		}

		public virtual bool IsActionVisible(Action action, ActionEventArgs e) {
			return true;
		}

		public virtual bool IsActionEnabled(Action action, ActionEventArgs e) {
			return true;
		}

		public virtual Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames) {
			return action.DestinationDialogType;
		}
	}
}
