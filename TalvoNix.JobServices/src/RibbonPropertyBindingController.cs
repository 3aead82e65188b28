using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Manages a binding between one or more <see cref="BusinessObject"/> data columns and
	/// various Ribbon components (such as toggle buttons).
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class deliberately avoids extensibility for special cases in the interest of keeping
	/// individual cases simple. Binding methods exported through specific Ribbon id's, like
	/// <see cref="RibbonID_PayItemLocked"/> exist to consolidate code involved in the core
	/// <see cref="SetPropertyValue"/> method.
	/// </para>
	/// <para>
	/// This controller is optimized for the situation where the business object and Ribbon
	/// components are loaded once, then typically not updated during system lifetime (i.e. a form
	/// stays open while the business object does not change). It may not function well if the
	/// business object or Ribbon components are regularly changed (especially DefaultPayItemLocked
	/// on the Job object given the connection between this binding and that mechanism). The
	/// <see cref="Init"/> method should ideally be called before the Ribbon is visible, before
	/// setting an initial business object, or else the business object should be reapplied after
	/// calling the method.
	/// </para>
	/// </remarks>
	public class RibbonPropertyBindingController : DisposableBaseController
	{
		/// <summary>
		/// Maps each bound column name to its ribbon item. A column holds one item, and a later
		/// AddItem for the same column replaces the entry without unhooking the old item's click
		/// handler.
		/// </summary>
		Dictionary<string, BarItem> mRibbonItemsByColumn = new Dictionary<string, BarItem>();

		public const string RibbonID_PayItemLocked = "TogglePayItemLocked";

		public const string RibbonID_TrackingChanges = "ToggleTrackingChanges";

		public const string RibbonID_IsQuantityFlagActive = "ToggleIsQuantityFlagActive";

		public const string RibbonID_IsTreeFilterActive = "IsTreeFilterActive";

		public const string RibbonID_CBSTreeFilterMode = "CBSTreeFilterMode";

		private HDBaseForm mRegisterForm = null;

		private BusinessObject mBusinessObject = null;

		public event EventHandler ComboBoxUpdated;

		/// <summary>
		/// Initializes the controller
		/// </summary>
		/// <param name="form">
		/// The <see cref="HDBaseForm"/> for which the Ribbon components must belong
		/// </param>
		public void Init(HDBaseForm form)
		{
			// Stores only the form. Items are looked up when AddItem or AddComboBox runs, so this
			// must be called before either, or mRegisterForm is null.
			this.mRegisterForm = form;
		}

		/// <summary>
		/// Adds an association between the specified column name and Ribbon component identifier,
		/// via an instance of the <see cref="BarItem"/> class
		/// </summary>
		/// <param name="columnName">
		/// The name of the column in a <see cref="BusinessObject"/> that will be associated with
		/// the control
		/// </param>
		/// <param name="ribbonID">
		/// The unique Ribbon id for the component to associate with the column(s) named in
		/// <paramref name="columnName"/>
		/// </param>
		public void AddItem(string columnName, string ribbonID)
		{
			// The lookup is by ribbon id in the registered form's ribbon. A null result means the
			// id is not on this form.
			BarItem barItem = mRegisterForm.Ribbon.Items[ribbonID];
			
			if (barItem == null)
			{
				throw new ArgumentException("RibbonPropertyBindingController ribbon item does not exist: " + ribbonID);
			}

			this.mRibbonItemsByColumn[columnName] = barItem;
			// Each AddItem call attaches one more handler, so adding the same item under two
			// columns makes one click toggle only the first column that the reverse lookup finds.
			barItem.ItemClick += RibbonItem_ItemClick;
		}

		public void AddComboBox(string ribbonIDEdit, string[] choices, int initialIndex)
		{
			// The direct cast throws InvalidCastException if the id names an item that is not a
			// BarEditItem. The null check below only covers an id that is missing.
			BarEditItem barEditItem = (BarEditItem)mRegisterForm.Ribbon.Items[ribbonIDEdit];

			if (barEditItem == null)
			{
				throw new ArgumentException("RibbonPropertyBindingController ribbon item does not exist: " + ribbonIDEdit);
			}

			RepositoryItemComboBox cboComboBox = new RepositoryItemComboBox();

			foreach (var choice in choices)
			{
				cboComboBox.Items.Add(choice);
			}

			// Disabling the text editor limits the value to the supplied choices, so the selected
			// text always matches one entry of the array.
			cboComboBox.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			barEditItem.Edit = cboComboBox;

			foreach (BarItemLink link in barEditItem.Links)
			{
				link.Width = 110;
			}

			// initialIndex must lie within choices, or this throws. An empty choices array always
			// fails here.
			barEditItem.EditValue = choices[initialIndex];

			// The handler is hooked after the initial value is set, so setting that value does not
			// raise ComboBoxUpdated.
			cboComboBox.SelectedIndexChanged += HandleRepositoryItemSelectedIndexChanged;
		}

		private void HandleRepositoryItemSelectedIndexChanged(object sender, EventArgs e)
		{
			// A selection change is ignored when no subscriber is attached to ComboBoxUpdated.
			ComboBoxUpdated?.Invoke(sender, e);
		}

		public void SetBusinessObject(BusinessObject bo)
		{
			// Handlers must be detached from the old object while mBusinessObject still points at
			// it, because detaching uses its Factory and JobAttachedTo.
			if (mBusinessObject != null)
			{
				DetachEventHandlers();
			}

			mBusinessObject = bo;

			if (mBusinessObject != null)
			{
				mBusinessObject.Factory.AddBusinessObjectsUpdatedEventHandler(mBusinessObject.JobAttachedTo, HandleBusinessObjectsUpdated);

				InputController.Instance.InputStatusChanged += new InputController.InputStatusEventHandler(HandleInputStatusChanged);
			}

			// This refreshes even when bo is null, so every bound item is shown unchecked and
			// disabled.
			UpdateControlGUI();
		}

		private void RibbonItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (mBusinessObject != null)
			{
				// This is a reverse lookup from the clicked item to its column. It is a linear
				// scan, which is fine for the few toggles bound here.
				string columnName = mRibbonItemsByColumn.Where(kvp => kvp.Value == e.Item).Select(kvp => kvp.Key).FirstOrDefault();

				if (columnName != null)
				{
					ColumnInfo info = mBusinessObject.Factory.GetColumnInfo(columnName);
					// A click always flips the current stored value rather than reading the
					// button's own check state.
					bool newValue = !mBusinessObject.GetColumnBool(columnName);
					SetPropertyValue(info, newValue);
				}
			}
		}

		/// <summary>
		/// This routes the change through the factory's data column event, so validation and
		/// read-only rules apply exactly as for normal input.
		/// </summary>
		private void SetPropertyValue(ColumnInfo columnInfo, bool newValue)
		{
			var requests = new System.Collections.ArrayList();
			bool updateGUIAfterChanges = false;

			if (columnInfo != null)
			{
				bool validationFailed;

				NetworkServices.Common.IRequest r = mBusinessObject.Factory.ProcessDataColumnEvent(mBusinessObject, columnInfo.mColumnName, newValue, InputSource.Normal, out validationFailed);

				if (r != null)
				{
					// The returned request is collected but not used further here. The GUI is left
					// for the business-object update event to refresh.
					requests.Add(r);
				}
				else
				{
					// A null request is treated as rejected or no-op input, so the control must be
					// resynced to undo the visual toggle.
					updateGUIAfterChanges = true;
				}
			}

			// Force the GUI to update just in case the change did not pass validation (or was a no-op),
			// but don't do it if this method is invoked in response to a BO update, or else we might
			// loop endlessly!
			if (updateGUIAfterChanges)
			{
				UpdateControlGUI();
			}
		}

		/// <summary>
		/// Updates the GUI based on business object property changes
		/// </summary>
		/// <remarks>
		/// The method will only invoke <see cref="UpdateControlGUI"/> on the GUI thread if the business object emitting
		/// the update is equal to the object this instance is managing (<see cref="mBusinessObject"/>), since no reason
		/// exists to refresh the controls otherwise.
		/// </remarks>
		/// <param name="e">The event arguments describing the change</param>
		private void HandleBusinessObjectsUpdated(BusinessObjectsUpdatedEventArgs e)
		{
			if (mBusinessObject != null)
			{
				bool invokeUpdate = false;

				// Iterate over all columns until a match is found, then refresh the control GUI
				BusinessObjectUpdatedEventArgs updateArgs = e.UpdatedArgsList.Cast<BusinessObjectUpdatedEventArgs>()
				                                             .FirstOrDefault(a => a.AffectedBusinessObject == mBusinessObject);

				// Only updates that touch this object and one of its bound columns trigger a
				// refresh, which keeps unrelated edits in the same job from repainting the ribbon.
				if (updateArgs != null)
				{
					foreach (BusinessObjectUpdatedEventArgs.Column col in updateArgs.Columns)
					{
						string colName = col.ColumnName;

						if (mRibbonItemsByColumn.ContainsKey(colName))
						{
							invokeUpdate = true;
							break;
						}
					}
				}
				
				if (invokeUpdate)
				{
					// The event may arrive off the GUI thread, so both refreshes are posted with
					// BeginInvoke.
					GuiThreadInvoker.BeginInvoke(new System.Windows.Forms.MethodInvoker(UpdateControlGUI));

					// Yuck, don't want to write an entirely new class to cross-wire updating check status and whether the BO
					// is locked. So, we'll just force update for all open radials. Not efficient, but this doesn't happen
					// so frequently that it is a huge burden. It feels more like a corner case when popping up a new
					// record dialog or something. All instances of this object ought to be getting the BO update anyway.
					GuiThreadInvoker.BeginInvoke(new System.Windows.Forms.MethodInvoker(UpdateActionAvailabilityForAllJobForms));
				}
			}
		}

		private void UpdateActionAvailabilityForAllJobForms()
		{
			// Queued invocations can run after disposal, so this and UpdateControlGUI bail out
			// once disposal has begun.
			if (this.IsHDDisposed || this.IsHDDisposing)
			{
				return;
			}

			// There is nothing to refresh without a job code, for example when the business object
			// was cleared before the posted call ran.
			string jobID = mBusinessObject?.GetJob()?.Code;

			if (jobID == null)
			{
				return;
			}

			// The false argument is passed through to GetJobForms unchanged. Only forms that are
			// HDBaseForm have an ActionManager to update.
			List<HDBaseForm> appForms = DialogManager.Instance.GetJobForms(jobID, false).OfType<HDBaseForm>().ToList();

			foreach (HDBaseForm form in appForms)
			{
				form.ActionManager?.UpdateActionAvailability();
			}
		}

		private void UpdateControlGUI()
		{
			if (this.IsHDDisposed || this.IsHDDisposing)
			{
				return;
			}

			// N.B. Logic relies on a BarItem to specify ribbon components but only ToolStripItems implement the
			// Checked and CheckedChanged properties, so additional code must be added to handle such cases.

			foreach (KeyValuePair<string, BarItem> kvp in mRibbonItemsByColumn)
			{
				string columnName = kvp.Key;
				BarItem barItem = kvp.Value;

				// Check state and enabled state are both recomputed from the object on every pass,
				// so the UI never keeps a stale toggle.
				bool isChecked = mBusinessObject?.GetColumnBool(columnName) ?? false; // Default to false if BO not set

				ActionManager.SetCheckStatus(barItem, isChecked);
				barItem.Enabled = GetIsEnabled(columnName);
			}
		}

		private void HandleInputStatusChanged(InputStatusEventArgs e)
		{
			// With no object set, Contains(null) is evaluated, so the result depends on whether
			// the event lists a null entry.
			if (e.BusinessObjects.Contains(mBusinessObject))
			{
				GuiThreadInvoker.BeginInvoke(new System.Windows.Forms.MethodInvoker(UpdateControlGUI));
			}
		}

		private bool GetIsEnabled(string columnName)
		{
			if (mBusinessObject == null)
			{
				return false;
			}

			return !mBusinessObject.IsColumnReadOnly(columnName, InputSource.Normal);
		}

		private void DetachEventHandlers()
		{
			// This must mirror the add calls in SetBusinessObject exactly. The delegate is
			// recreated, and removal matches on target and method.
			mBusinessObject.Factory.RemoveBusinessObjectsUpdatedEventHandler(mBusinessObject.JobAttachedTo, HandleBusinessObjectsUpdated);

			InputController.Instance.InputStatusChanged -= new InputController.InputStatusEventHandler(HandleInputStatusChanged);
		}

		public override void HDDispose()
		{
			// A null check avoids dereferencing Factory when no object was ever set. Clearing the
			// field makes later queued refreshes show the empty state.
			if (mBusinessObject != null)
			{
				DetachEventHandlers();
				mBusinessObject = null;
			}

			base.HDDispose();
		}
	}
}
