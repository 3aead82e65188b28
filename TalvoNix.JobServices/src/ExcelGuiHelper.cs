/*
 * Connects a register's grid to a spreadsheet link integrator. Linked cells get tooltips and a
 * hand cursor, clicks on linked cells move focus into the workbook, and link/unlink actions are
 * enabled or shown according to the selection. The internal constructor subscribes to Alt-key
 * events from the nested KeyboardListener, registers with the integrator, hooks grid and
 * controller events, and adds the primary view to the managed views. Detail views join and leave
 * that list through ViewRegistered and ViewRemoved. Mouse-down and Alt changes both run the same
 * hit-test logic, and the controller's Disposing event detaches everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.Linq;

using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ViewInfo;

using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;

using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// This class provides generic logic to handle excel link events from the UI side.
	/// It is not fully self-contained but plays together with <see cref="ExcelLink"/>,
	/// <see cref="ExcelLinkFactory"/>, and <see cref="BusinessObject"/>.
	/// This class can be easily reused whereever a <see cref="RegisterController"/> is used.
	/// </summary>
	public class ExcelGuiHelper : DisposableBaseController, IActionConsumer
	{
		#region Constructor / Destructor / HDDispose
		/// <summary>
		/// Job used for link queries; only the internal constructor assigns it, and only when the
		/// workbook is accessible.
		/// </summary>
		Job mJob;
		[NonDisposable(SetToNull = true)]
		RegisterController mRegisterController;
		/// <summary>
		/// These two flags decide which views become managed and whether link actions are visible
		/// for primary or detail views.
		/// </summary>
		bool mAllowPrimaryViewLinking;
		bool mAllowDetailViewLinking;
		/// <summary>
		/// Comes from the job factory and does the workbook work for this helper: access checks,
		/// link lookup, focus, unlinking and emergency shutdown.
		/// </summary>
		private ISpreadsheetLinkIntegrator mLinkIntegrator;

		/// <summary>
		/// Sets only the integrator; mJob and the controller stay unset, so members that use them
		/// depend on the internal constructor.
		/// </summary>
		public ExcelGuiHelper(Job job)
		{
			this.mLinkIntegrator = JobFactory.GetFactory().SpreadsheetLinkProvider;
		}

		/// <summary>
		/// Initializes the Excel Gui Helper environment for the given register controller
		/// </summary>
		internal ExcelGuiHelper(Job job, RegisterController registerController, bool allowPrimaryViewLinking, bool allowDetailViewLinking)
			: this(job)
		{
			// only proceed, if the workbook is accessible
			if (!this.mLinkIntegrator.WorkbookAccessible)
			{
				// Returning here skips every subscription below, so a helper built while the
				// workbook is inaccessible reacts to no grid or keyboard events.
				return;
			}
			this.mJob = job;
			this.mRegisterController = registerController;
			this.mAllowPrimaryViewLinking = allowPrimaryViewLinking;
			this.mAllowDetailViewLinking = allowDetailViewLinking;

			// The cached delegate lets every deferred focus request from HandleMouseDown queue the
			// same SetFocusX invoker.
			this.mSetFocusInvoker = SetFocusX;

			// init logic to detect ALT key up  / down
			ExcelGuiHelper.KeyboardListener.Instance.AltKeyDown += HandleAltKeyUpDown;
			// The listener is a single shared instance, so each helper subscribes separately and
			// must unsubscribe in HDDispose, or the listener keeps the helper reachable.
			ExcelGuiHelper.KeyboardListener.Instance.AltKeyUp += HandleAltKeyUpDown;

			// update workbook status and register for further events
			this.mLinkIntegrator.RegisterGuiHelper(this);

			// wire overall handlers (fired before the more detailed handlers below)
			AttachRegisterControllerHandlers();

			// init list of managed grids

			if (this.mAllowPrimaryViewLinking)
			{
				// Detail views are not added here; they arrive later through
				// HandleGridViewRegistered.
				InitManagedGridView(this.mRegisterController.GridControl.PrimaryView);
			}
		}

		/// <summary>
		/// Ties this helper's lifetime to the controller: when the controller disposes, the
		/// integrator stops tracking the helper and its handlers are detached.
		/// </summary>
		private void HandleRegisterControllerDisposing(object sender, EventArgs e)
		{
			this.mLinkIntegrator.UnregisterGuiHelper(this);
			HDDispose();
		}

		/// <summary>
		/// Removing event handlers that were never added has no effect, so this also runs cleanly
		/// after the constructor returned early.
		/// </summary>
		public override void HDDispose()
		{
			ExcelGuiHelper.KeyboardListener.Instance.AltKeyDown -= HandleAltKeyUpDown;
			ExcelGuiHelper.KeyboardListener.Instance.AltKeyUp -= HandleAltKeyUpDown;

			// detach events
			if (this.mRegisterController != null)
			{
				DetachRegisterControllerHandlers();
			}

			// clean up detail gridviews
			foreach (GridView view in this.mManagedGridViews)
			{
				// Only the mouse-down handlers are removed; the list entries stay.
				DetachManagedGridViewHandlers(view);
			}

			// clean up base
			base.HDDispose();
		}

		#endregion

		#region Private members

		/// <summary>
		/// Views whose mouse-down is hooked: the primary view when primary linking is allowed, plus
		/// detail views registered while detail linking is allowed.
		/// </summary>
		[NonDisposable(SetToNull = true)]
		private ArrayList mManagedGridViews = new ArrayList();

		/// <summary>
		/// Null is ignored, and there is no duplicate check, so a view passed twice is listed and
		/// hooked twice.
		/// </summary>
		private void InitManagedGridView(GridView gridView)
		{
			if (gridView == null)
			{
				return;
			}
			this.mManagedGridViews.Add(gridView);
			AttachManagedGridViewHandlers(gridView);
		}

		/// <summary>
		/// ArrayList.Remove drops only the first matching entry.
		/// </summary>
		private void RemoveManagedGridView(GridView gridView)
		{
			if (gridView == null)
			{
				return;
			}
			this.mManagedGridViews.Remove(gridView);
			DetachManagedGridViewHandlers(gridView);
		}

		public RegisterController RegisterController
		{
			get
			{
				return this.mRegisterController;
			}
		}

		/// <summary>
		/// Stored delegates let the exact instances that were added be removed later.
		/// </summary>
		private MouseEventHandler mMouseDownHandler;
		private ViewOperationEventHandler mGridViewRegisteredHandler;
		private ViewOperationEventHandler mGridViewRemovedHandler;
		private MethodInvoker mSetFocusInvoker;

		/// <summary>
		/// Does nothing until AttachRegisterControllerHandlers has created
		/// mGridViewRegisteredHandler, so calling it before attaching or a second time does no
		/// harm.
		/// </summary>
		private void DetachRegisterControllerHandlers()
		{
			if (this.mRegisterController == null)
			{
				return;
			}
			if (this.mGridViewRegisteredHandler != null && this.mRegisterController != null)
			{
				if (this.mRegisterController.GridControl != null)
				{
					(this.mRegisterController.GridControl).ViewRegistered -= this.mGridViewRegisteredHandler;
					(this.mRegisterController.GridControl).ViewRemoved -= this.mGridViewRemovedHandler;
					this.mRegisterController.GridControl.GetCustomToolTip -= HandleGetCustomToolTip;
				}
				this.mRegisterController.Disposing -= HandleRegisterControllerDisposing;
			}
		}

		private void AttachRegisterControllerHandlers()
		{
			if (this.mGridViewRegisteredHandler == null)
			{
				this.mGridViewRegisteredHandler = HandleGridViewRegistered;
				this.mGridViewRemovedHandler = HandleGridViewRemoved;
			}
			(this.mRegisterController.GridControl).ViewRegistered += this.mGridViewRegisteredHandler;
			(this.mRegisterController.GridControl).ViewRemoved += this.mGridViewRemovedHandler;
			this.mRegisterController.Disposing += HandleRegisterControllerDisposing;
			this.mRegisterController.GridControl.GetCustomToolTip += HandleGetCustomToolTip;
		}

		private void DetachManagedGridViewHandlers(GridView gridView)
		{
			// detach events
			if (gridView != null && this.mMouseDownHandler != null)
			{
				gridView.MouseDown -= this.mMouseDownHandler;
			}
		}

		private void AttachManagedGridViewHandlers(GridView gridView)
		{
			if (gridView == null)
			{
				return;
			}
			if (this.mMouseDownHandler == null)
			{
				this.mMouseDownHandler = HandleMouseDown;
			}
			gridView.MouseDown += this.mMouseDownHandler;
		}

		/// <summary>
		/// Returns the managed view equal to the grid's focused view, or null when the focused view
		/// is not managed.
		/// </summary>
		private GridView GetFocusedViewIfManaged()
		{
			foreach (GridView view in this.mManagedGridViews)
			{
				if ((this.mRegisterController.GridControl.FocusedView).Equals(view))
				{
					return view;
				}
			}
			return null;
		}

		private void HandleGridViewRegistered(object sender, ViewOperationEventArgs e)
		{
			if (this.mAllowDetailViewLinking)
			{
				// The cast expects every registered view to be a GridView.
				InitManagedGridView((GridView)e.View);
			}
		}

		private void HandleGridViewRemoved(object sender, ViewOperationEventArgs e)
		{
			if (this.mAllowDetailViewLinking)
			{
				RemoveManagedGridView((GridView)e.View);
			}
		}

		private void HandleMenuItemExcelLink_Click(object sender, BusinessObjectActionEventArgs e)
		{
			// This handler only reports an error through ErrorHandler; it creates no link.
			ErrorHandler.Instance.ShowError(UIContent.ExcelGuiHelperErrorPluginNotFound);
		}

		private void HandleMenuItemExcelUnLink_Click(object sender, BusinessObjectActionEventArgs e)
		{
			this.UnLinkExcelCell(e);
		}

		/// <summary>
		/// The getter has side effects. When the workbook is read-only, it asks the integrator to
		/// show it and then reads the state again, so the result reflects what happened in between.
		/// </summary>
		public bool IsWorkbookReadOnly
		{
			get
			{
				if (this.mLinkIntegrator.IsWorkbookReadOnly(mJob))
				{
					// ask user to switch to edit mode
					this.mLinkIntegrator.ShowWorkbook(mJob, false);
					// re-evaluate
					return this.mLinkIntegrator.IsWorkbookReadOnly(mJob);
				}
				return false;
			}
		}

		private void HandleGetCustomToolTip(GridControlEx sender, GetCustomToolTipEventArgs e)
		{
			SetToolTipAndCursor(sender, e.HoverInfo, e);
		}

		/// <summary>
		/// Shared by the tooltip event and the Alt handler; with e null, only the cursor changes.
		/// Results by link state: a missing cell name gives the not-found text, and a prorated link
		/// gives the prorated text. A pull link gives follow-link text for a valid hyperlink, else
		/// the bare cell name. A push link shows the hand only when the column is read-only or Alt
		/// is held.
		/// </summary>
		private void SetToolTipAndCursor(GridControlEx sender, GridHitInfo hitInfo,
			GetCustomToolTipEventArgs e)
		{
			if (e != null && e.IsHandled)
			{
				// This return happens before the try, so an already handled tooltip leaves the
				// cursor untouched.
				return; // abort since event was already handled elsewhere
			}

			GridControlEx gridControl = sender;
			bool setCursorHand = false;
			// Every early return inside the try still runs the finally, which resets the cursor to
			// default because setCursorHand is still false.
			try
			{
				// validate literally
				if (hitInfo.Column != null)
				{
					if (hitInfo.HitTest == GridHitTest.GroupPanel)
					{
						return;
					}

					GridViewEx gridView = (GridViewEx)hitInfo.Column.View;

					// get business object
					BusinessObject businessObject = RegisterController.GetBusinessObjectFromRowHandle(gridView, hitInfo.RowHandle);
					if (businessObject == null)
					{
						return;
					}

					// get column info
					ColumnInfo columnInfo = businessObject.Factory.GetColumnInfo(hitInfo.Column.FieldName);
					if (columnInfo == null || !columnInfo.IsExcelLinkingAllowed)
					{
						return;
					}

					// get excel link
					ExcelLink excelLink = this.mLinkIntegrator.GetFieldLink(businessObject, hitInfo.Column.FieldName);
					if (excelLink == null)
					{
						return;
					}
					// From here the hand cursor is used, unless the push branch below overrides
					// it.
					setCursorHand = true;

					// init tooltip text
					string toolTipText = null;
					if (!excelLink.CellNameExists)
					{
						// check linked value is vaild anymore
						toolTipText = string.Format(UIContent.ExcelGuiHelperErrorLinkNotFound, excelLink.ExcelCellName);
					}
					else if (excelLink.Prorate)
					{
						toolTipText = string.Format(UIContent.ExcelGuiHelperToolTipProrated, excelLink.ExcelCellName);
					}
					else if (!excelLink.IsPushToExcel)
					{
						bool followLink = false;
						if (columnInfo.IsHyperlinkingAllowed)
						{
							object value = gridView.GetRowCellValue(hitInfo.RowHandle, hitInfo.Column);
							followLink = businessObject.Factory.IsValidHyperlink(columnInfo, value == null ? null : value.ToString());
						}

						if (followLink)
						{
							toolTipText = string.Format(UIContent.ExcelGuiHelperToolTipFollowLink, excelLink.ExcelCellName);
						}
						else
						{
							toolTipText = excelLink.ExcelCellName;
						}
					}
					else
					{
						bool isColumnReadOnly = IsColumnReadOnly(businessObject, columnInfo.mColumnName);
						// Example: on an editable push cell without Alt, the cursor stays default
						// and the text is follow-link; holding Alt turns the cursor into a hand
						// and keeps the same text.
						setCursorHand = isColumnReadOnly || Control.ModifierKeys == Keys.Alt;
						if (isColumnReadOnly)
						{
							toolTipText = excelLink.ExcelCellName;
						}
						else
						{
							toolTipText = string.Format(UIContent.ExcelGuiHelperToolTipFollowLink, excelLink.ExcelCellName);
						}
					}

					// With e null, as from the Alt handler, no tooltip is set.
					if (e != null && toolTipText != null)
					{
						e.OverwriteDefault = true;
						e.ToolTipText = toolTipText;
						e.IsHandled = true;
					}
				}
			}
			finally
			{
				// Only default and hand cursors are replaced, so any other cursor set elsewhere
				// stays.
				if (Cursor.Current == Cursors.Default || Cursor.Current == Cursors.Hand)
				{
					gridControl.Cursor = setCursorHand ? Cursors.Hand : Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Alt changes the push-link cursor rule, so hit info is recomputed at the current mouse
		/// position in the focused view without waiting for a mouse move.
		/// </summary>
		private void HandleAltKeyUpDown(object sender, EventArgs e)
		{
			GridControlEx gridControl = this.RegisterController.GridControl;
			GridHitInfo hitInfo = ((GridViewEx)gridControl.FocusedView).CalcHitInfo(
				gridControl.PointToClient(Control.MousePosition));
			SetToolTipAndCursor(gridControl, hitInfo, null);
		}

		/// <summary>
		/// Decides whether a left click on a linked cell stays in the grid or moves focus to the
		/// workbook. Example: with Alt held, both early returns below are skipped and focus moves.
		/// Without Alt, an editable push cell opens its editor, and a pull cell with a valid
		/// hyperlink opens the link.
		/// </summary>
		private void HandleMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			GridViewEx gridView = (GridViewEx)sender;
			// During block selection, clicks stay in the grid.
			if (gridView.GridControlEx.IsBlockSelectEnabled)
			{
				return;
			}

			// validate literally
			GridHitInfo hitInfo = gridView.CalcHitInfo(
				gridView.GridControl.PointToClient(Control.MousePosition));

			if (!hitInfo.InRowCell)
			{
				return; // no row cell hit
			}

			if (hitInfo.HitTest == GridHitTest.GroupPanel)
			{
				return;
			}

			// get business object
			BusinessObject businessObject = RegisterController.GetBusinessObjectFromRowHandle(gridView, hitInfo.RowHandle);
			if (businessObject == null
				|| (hitInfo.Column == null && gridView.FocusedColumn == null))
			{
				return;
			}
			// When the hit has no column, the focused column's field is used.
			string fieldName = (hitInfo.Column == null) ? gridView.FocusedColumn.FieldName : hitInfo.Column.FieldName;

			// get excel link
			ExcelLink excelLink = ExcelLinkFactory.GetFactory().GetExcelLink(
				this.mJob, businessObject.UID, fieldName);
			if (excelLink == null)
			{
				return;
			}

			if (excelLink.IsPushToExcel && !IsColumnReadOnly(businessObject, fieldName) && Control.ModifierKeys != Keys.Alt)
			{
				// allow default handler to open the cell editor
				return;
			}

			if (!excelLink.IsPushToExcel && Control.ModifierKeys != Keys.Alt)
			{
				ColumnInfo columnInfo = businessObject.Factory.GetColumnInfo(fieldName);
				if (columnInfo != null && columnInfo.IsHyperlinkingAllowed)
				{
					object value = gridView.GetRowCellValue(hitInfo.RowHandle, fieldName);
					string text = (value == null) ? null : value.ToString();
					if (businessObject.Factory.IsValidHyperlink(columnInfo, text))
					{
						// allow grid handler to open hyperlink
						return;
					}
				}
			}

			// proceed with focus temrination
			Thread.Sleep(50);
			// The focus move is queued through GuiThreadInvoker instead of being called inline.
			GuiThreadInvoker.BeginInvoke(this.mSetFocusInvoker);
		}

		private bool IsColumnReadOnly(BusinessObject businessObject, string fieldName)
		{
			return this.mRegisterController.GetIsColumnReadOnly(businessObject, fieldName);
		}

		private void SetFocusX()
		{
			// The queued invoker may run after the helper was disposed, hence this check.
			if (this.IsHDDisposed)
			{
				return;
			}

			SetFocusToExcelCell(this.mRegisterController);
		}

		#endregion

		#region internals

		/// <summary>
		/// The editor is hidden first, and the integrator's parent is the MDI parent if any, else
		/// the form itself. Afterwards the grid is refreshed and read-only columns are updated. Any
		/// exception goes to the integrator's EmergencyShutdown instead of propagating.
		/// </summary>
		public void SetFocusToExcelCell(RegisterController registerController)
		{
			try
			{
				BusinessObject businessObject;
				string fieldName;
				if (GetSelectedBoAndFieldName(registerController, out businessObject, out fieldName))
				{
					registerController.GridControl.FocusedView.HideEditor();
					this.mLinkIntegrator.SetFocusToCell(
						registerController.ParentForm.MdiParent ?? registerController.ParentForm,
						businessObject, fieldName);
					registerController.GridControl.Refresh();
					registerController.GridControl.UpdateReadOnlyColumns();
				}
			}
			catch (Exception ex)
			{
				this.mLinkIntegrator.EmergencyShutdown(ex);
			}
		}

		public void UnLinkExcelCell(BusinessObject linkedBusinessObject, string linkedFieldName)
		{
			this.mLinkIntegrator.UnLinkExcelCell(linkedBusinessObject, linkedFieldName);
		}

		/// <summary>
		/// Unlinks every pair of selected object and field: three block-selected rows with two
		/// columns make six calls, followed by one refresh.
		/// </summary>
		public void UnLinkExcelCell(BusinessObjectActionEventArgs args)
		{
			try
			{
				List<BusinessObject> selectedObjects;
				List<string> selectedFieldNames;
				GetSelectedObjects(args, out selectedObjects, out selectedFieldNames);

				if (selectedObjects.Count > 0 && selectedFieldNames.Count > 0)
				{
					args.Controller.GridControl.FindForm().Focus();

					foreach (BusinessObject bo in selectedObjects)
					{
						foreach (string fieldName in selectedFieldNames)
						{
							UnLinkExcelCell(bo, fieldName);
						}
					}

					args.Controller.GridControl.Refresh();
					args.Controller.GridControl.UpdateReadOnlyColumns();
				}
			}
			catch (Exception ex)
			{
				this.mLinkIntegrator.EmergencyShutdown(ex);
			}
		}

		/// <summary>
		/// Returns false when the focused view has no focused column or no business object is
		/// found. Otherwise it uses the first selected object, or the focused row's object when the
		/// controller returns no selection list.
		/// </summary>
		private bool GetSelectedBoAndFieldName(RegisterController registerController, out BusinessObject businessObject, out string fieldName)
		{
			businessObject = null;
			fieldName = string.Empty;

			GridView gridView = (GridView)registerController.GridControl.FocusedView;
			ArrayList businessObjects = registerController.GetSelectedBusinessObjects(true, false);

			if (gridView?.FocusedColumn == null)
			{
				return false;
			}
			else if (businessObjects == null)
			{
				businessObject = RegisterController.GetBusinessObjectFromRowHandle(gridView, gridView.FocusedRowHandle);
			}
			else if (businessObjects != null)
			{
				businessObject = (BusinessObject)businessObjects[0];
			}

			if (businessObject == null)
			{
				return false;
			}

			fieldName = gridView.FocusedColumn.FieldName;
			return true;
		}

		/// <summary>
		/// Each step has its own try/catch, so one failing view does not stop the cursor reset and
		/// detach for the others.
		/// </summary>
		protected internal void EmergencyShutdown()
		{
			// continue best-effort
			try
			{
				DetachRegisterControllerHandlers();
			}
			catch
			{
			}
			foreach (GridView view in this.mManagedGridViews)
			{
				try
				{
					view.GridControl.Cursor = Cursors.Default;
					DetachManagedGridViewHandlers(view);
				}
				catch
				{
				}
			}
		}

		#endregion

		#region IActionConsumer Members

		/// <summary>
		/// LinkToExcel actions need every selected cell to allow linking and be unlinked.
		/// UnlinkFromExcel needs at least one linked cell. Any enabled result then also requires an
		/// accessible workbook.
		/// </summary>
		public bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			bool isEnabled = false;
			BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;
			List<BusinessObject> selectedObjects;
			List<string> selectedFieldNames;
			GetSelectedObjects(args, out selectedObjects, out selectedFieldNames);

			if (selectedObjects.Count > 0 && selectedFieldNames.Count > 0)
			{
				bool allLinked = true;
				bool anyLinked = false;

				foreach (BusinessObject bo in selectedObjects)
				{
					foreach (string fieldName in selectedFieldNames)
					{
						if (bo.Factory.GetColumnInfo(fieldName)?.IsExcelLinkingAllowed ?? false)
						{
							bool currLinked = ExcelLinkFactory.GetFactory().IsLinked(
								args.Job, bo.UID, fieldName);
							anyLinked |= currLinked;
							// allLinked stays true only while every cell is unlinked. Example: two
							// rows with one field, where only the second row is linked, give
							// allLinked false and anyLinked true. Link is disabled and unlink
							// enabled.
							allLinked &= !currLinked;
						}
						else
						{
							allLinked = false;
						}
					}
				}

				// StartsWith matches both LinkToExcel and LinkToExcelMany.
				if ((action.Identifier.StartsWith("LinkToExcel")) && allLinked)
				{
					isEnabled = true;
				}
				else if ((action.Identifier == "UnlinkFromExcel") && anyLinked)
				{
					isEnabled = true;
				}

				if (isEnabled)
				{
					isEnabled = this.mLinkIntegrator.WorkbookAccessible;
				}
			}
			return isEnabled;
		}

		/// <summary>
		/// A block selection wins when it has rows and selected column names, giving rows times
		/// those columns. Otherwise the ordinary selected objects are paired with the focused
		/// column only. Both lists stay empty without an actual view and focused column.
		/// </summary>
		public static void GetSelectedObjects(BusinessObjectActionEventArgs args,
			out List<BusinessObject> selectedObjects,
			out List<string> selectedFieldNames)
		{
			selectedObjects = new List<BusinessObject>();
			selectedFieldNames = new List<string>();

			if (args.ActualView != null && args.ActualView.FocusedColumn != null)
			{
				if (args.ActualView.IsBlockSelectEnabled)
				{
					ArrayList blockRows = args.ActualView.BlockSelector.GetRows();
					if (blockRows != null && blockRows.Count > 0 &&
						args.SelectedColumnNames?.Count > 0)
					{
						selectedObjects.AddRange(blockRows.Cast<BusinessObject>());
						selectedFieldNames.AddRange(args.SelectedColumnNames.Cast<string>());
						return;
					}
				}

				if (args.SelectedObjectCount > 0)
				{
					selectedObjects.AddRange(args.SelectedObjects.Cast<BusinessObject>());
					selectedFieldNames.Add(args.ActualView.FocusedColumn.FieldName);
				}
			}
		}

		public bool IsFocusRequired
		{
			get
			{
				return true;
			}
		}

		public bool IsActionAvailable(Action action)
		{
			return true;
		}

		/// <summary>
		/// Hidden outside menus unless the form is a register form, hidden on read-only views, and
		/// hidden for primary or detail views whose linking flag is off.
		/// </summary>
		public bool IsActionVisible(Action action, ActionEventArgs e)
		{
			bool isVisible = action.IsVisible;
			BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;
			if (args.ChosenInterface != InterfaceFlags.Menu && !(args.ParentForm is IRegisterForm))
			{
				isVisible = false;
			}
			else if (args.IsReadOnlyView)
			{
				isVisible = false;
			}
			else if (!args.IsDetailView && !this.mAllowPrimaryViewLinking)
			{
				isVisible = false;
			}
			else if (args.IsDetailView && !this.mAllowDetailViewLinking)
			{
				isVisible = false;
			}

			if (isVisible && args.Action.Identifier.StartsWith("LinkToExcel"))
			{
				List<BusinessObject> selectedObjects;
				List<string> selectedFieldNames;
				GetSelectedObjects(args, out selectedObjects, out selectedFieldNames);

				// Example: one row with two block-selected columns makes showMany true, which
				// hides LinkToExcel and leaves LinkToExcelMany visible.
				bool showMany = selectedObjects.Count > 1 || selectedFieldNames.Count > 1;
				if (args.Action.Identifier == "LinkToExcel" && showMany)
				{
					isVisible = false;
				}
				else if (args.Action.Identifier == "LinkToExcelMany" && !showMany)
				{
					isVisible = false;
				}
			}

			return isVisible;
		}

		public Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
		{
			return action.DestinationDialogType;
		}

		#endregion

		/// <summary>
		/// Application-wide message filter that raises events when Alt (Keys.Menu) is pressed or
		/// released as a system key. It receives nothing until Initialize adds it to the
		/// application's filters.
		/// </summary>
		public class KeyboardListener : IMessageFilter
		{
			private const int WM_SYSKEYDOWN = 0x0104;
			private const int WM_SYSKEYUP = 0x0105;

			public static readonly KeyboardListener Instance = new KeyboardListener();

			public event EventHandler AltKeyDown;
			public event EventHandler AltKeyUp;

			private KeyboardListener()
			{
			}

			public static void Initialize()
			{
				Application.AddMessageFilter(Instance);
			}

			public bool PreFilterMessage(ref Message msg)
			{
				switch (msg.Msg)
				{
					case WM_SYSKEYDOWN:
						if ((Keys)(int)msg.WParam == Keys.Menu && this.AltKeyDown != null)
						{
							this.AltKeyDown(this, EventArgs.Empty);
						}
						break;
					case WM_SYSKEYUP:
						if ((Keys)(int)msg.WParam == Keys.Menu && this.AltKeyUp != null)
						{
							this.AltKeyUp(this, EventArgs.Empty);
						}
						break;
				}
				// Returning false lets every message go on to its normal target.
				return false;
			}
		}
	}
}
