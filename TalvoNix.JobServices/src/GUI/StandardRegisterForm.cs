using System;
using System.Collections;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the standard register dialogs: the grid of the register and, under it, the OK
	/// and Cancel buttons shown in selection mode or by ShowButtons. As an action consumer it leaves
	/// every action of its type available; the dialogs narrow that down.
	/// </summary>
	public partial class StandardRegisterForm : SelectionRegister, ICaptionController, IActionConsumer {
		public StandardRegisterForm() {
			InitializeComponent();
			SetGridView(gridControl.PrimaryView);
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
