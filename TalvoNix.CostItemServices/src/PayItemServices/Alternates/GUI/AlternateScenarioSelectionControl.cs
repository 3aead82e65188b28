/*
 * Provides a toolstrip control for choosing which of a job's alternates are active. AddToRegister
 * builds the control and a ToolStripSpringHost, calls Init, and places the host on the register's
 * main toolbar ahead of the ToggleViewAlternateScenarios button. Init stores the job, form and
 * host, subscribes to alternate, job and input-status events, and fills the list; each handler
 * queues RefreshItems on the GUI thread, which rebuilds the checked items and enables the combo
 * only while the job's original budget is not established and the activation action allows it.
 * When the drop-down closes, the static HandleAlternatesCloseUp validates each changed check and
 * sends the accepted IsActive changes as one column-change request; Dispose removes the
 * subscriptions.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;

using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.CostItemServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.Alternates.GUI
{
    public class AlternateScenarioSelectionControl : UserControl
    {
        #region ToolStripSpringHost
        /// <summary>
        /// Hosts a control on a toolstrip at the control's preferred width plus slack, shrinking it
        /// to the space the strip's other items leave when that is smaller.
        /// </summary>
        public class ToolStripSpringHost : ToolStripControlHost
        {
            private Control mControl;

            public ToolStripSpringHost(Control control) : base(control)
            {
                mControl = control;
            }

            public override Size GetPreferredSize(Size proposedSize)
            {
                try
                {
                    // Starts from the strip's inner width less its padding, this item's margin and
                    // one pixel; e.g. a 600-pixel rectangle with 4 pixels of padding and 4 of
                    // margin gives 591, before the other items are subtracted.
                    int springWidth = Owner.DisplayRectangle.Width - Owner.Padding.Horizontal - Margin.Horizontal - 1;

                    foreach (ToolStripItem item in Owner.Items)
                    {
                        if (item.Visible && item != this)
                            springWidth -= item.Width + item.Margin.Horizontal;
                    }

                    // The overflow button takes room only when it shows and this item is still on
                    // the main strip.
                    if (Owner.OverflowButton.Visible && !IsOnOverflow)
                        springWidth -= Owner.OverflowButton.Width;

                    Size preferredSize = mControl.GetPreferredSize(proposedSize);
                    // Adds 10 pixels of slack to the hosted control's own preferred width.
                    preferredSize.Width += 10;

                    // Takes the smaller of preferred and leftover width, except that a leftover
                    // below the control's minimum also falls back to the preferred width; e.g.
                    // preferred 210 and leftover 591 give 210, leftover 150 gives 150, leftover 20
                    // with a 30-pixel minimum gives 210.
                    if (preferredSize.Width < springWidth || springWidth < mControl.MinimumSize.Width)
                        springWidth = preferredSize.Width;

                    // Height comes from the base host; only the width is replaced.
                    Size springSize = base.GetPreferredSize(proposedSize);
                    springSize.Width = springWidth;

                    return springSize;
                }
                catch (Exception e)
                {
                    // Any failure while measuring, such as a null Owner when the item is not on a
                    // strip, is logged and the base size is used instead.
                    LogManager.Log(e);
                    return base.GetPreferredSize(proposedSize);
                }
            }
        }
        #endregion

        /// <summary>
        ///     Adds an alternate scenario application selection control to a form's toolstrip.
        ///     For most use cases, this control is released through the disposal of the toolstrip itself.
        /// </summary>
        public static AlternateScenarioSelectionControl AddToRegister(HDBaseForm registerForm, Job job)
        {
            /*
             * When in Selection Mode, this control and its behavior with respect to the alternate 
             * scenarios' IsActive property conflicts with the purpose of Selection Mode.
             */
            if (registerForm is SelectionRegister releaseRegisterForm && releaseRegisterForm.IsSelectionModeActive)
                return null;

            // Init runs before the host joins the toolbar, so mHost and the job are set by the
            // time toolbar layout sizes the control.
            AlternateScenarioSelectionControl control = new AlternateScenarioSelectionControl();
            var host = new ToolStripSpringHost(control);

            control.Init(job, registerForm, host);

            // The toggle button is taken off and re-added after the host so it stays to the
            // selector's right; with no such button the host is simply appended.
            ToolStripItem showAlternatesButton = ((ActionManager)registerForm.ActionManager).GetToolBarButton("ToggleViewAlternateScenarios");
            if (showAlternatesButton != null)
                registerForm.MainToolBar.Items.Remove(showAlternatesButton);

            registerForm.MainToolBar.Items.Add(host);
            host.SetVisible(true);

            if (showAlternatesButton != null)
            {
                // Leaves a 4-pixel gap on the right between the host and the re-added toggle
                // button.
                host.Margin = new Padding(host.Margin.Left, host.Margin.Top, 4, host.Margin.Bottom);
                registerForm.MainToolBar.Items.Add(showAlternatesButton);
            }

            return control;
        }

        private Job mJob;
        private Label lblScenario;
        private CheckedComboBoxEdit cboAlternates;
        private HDBaseForm mRegisterForm;
        /// <summary>
        /// Host carrying this control; its width decides whether the label shows, and its tooltip
        /// carries the combo text while the combo is disabled.
        /// </summary>
        private ToolStripControlHost mHost;

        public AlternateScenarioSelectionControl()
        {
            lblScenario = new Label();
            lblScenario.Text = string.Format("{0}:", UIContent.ReadableNameAlternateScenario);
            lblScenario.TextAlign = ContentAlignment.MiddleRight;
            lblScenario.AutoSize = true;
            lblScenario.MinimumSize = lblScenario.Size;   // don't allow to grow if parent height changes
            lblScenario.Padding = new Padding(8, 0, 4, 0);
            lblScenario.Dock = DockStyle.Left;

            cboAlternates = new CheckedComboBoxEdit();
            cboAlternates.Properties.SelectAllItemCaption = UIContent.AlternateScenarioSelectionControlSelectAll;
            // Checked items are joined with '+' in the edit text, which RefreshItems also copies
            // into the tooltips.
            cboAlternates.Properties.SeparatorChar = '+';
            cboAlternates.CloseUp += HandleAlternatesCloseUp;
            cboAlternates.Dock = DockStyle.Fill;
            cboAlternates.MinimumSize = new Size(30, 21);   // a combo box must have a positive width, otherwise the toolstrip container does not display it

            // The label is added after the fill-docked combo, so docking lays the label out first
            // on the left and gives the combo the remaining width.
            Controls.Add(cboAlternates);
            Controls.Add(lblScenario);

            BackColor = Color.Transparent;
            Size = new Size(cboAlternates.Right, cboAlternates.Height);
            Margin = new Padding(0, 0, 4, 0);   // set this, otherwise toolstrip container uses its own default of 12 pixels
            MinimumSize = cboAlternates.MinimumSize;    // don't allow the parent toolstrip container to resize this
        }

        /// <summary>
        /// Must run before the control is shown: RefreshItems and GetIsEnabled read mJob,
        /// mRegisterForm and mHost, and Dispose removes the handlers added here.
        /// </summary>
        public void Init(Job job, HDBaseForm registerForm, ToolStripControlHost host)
        {
            mJob = job;
            mRegisterForm = registerForm;
            mHost = host;

            AlternateFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleAlternatesChanged);
            JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
            InputController.Instance.InputStatusChanged += HandleInputStatusChanged;

            RefreshItems();
        }

        protected override void Dispose(bool disposing)
        {
            // The factory and input controller events hold references to this control's handlers,
            // so they are removed before the base disposal.
            AlternateFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleAlternatesChanged);
            JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;
            InputController.Instance.InputStatusChanged -= HandleInputStatusChanged;

            base.Dispose(disposing);
        }

        private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            // Only an update to this job's IsOriginalBudgetEstablished triggers a refresh, since
            // that flag decides whether the combo is enabled.
            if (arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(x => x.AffectedBusinessObject == mJob && x.IsChanged("IsOriginalBudgetEstablished")))
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshItems));
        }

        private void HandleAlternatesChanged(BusinessObjectsChangedEventArgs e)
        {
            // The refresh is queued on the GUI thread with BeginInvoke rather than run in the
            // event's own context, because it touches WinForms controls.
            GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshItems));
        }

        private void HandleInputStatusChanged(InputStatusEventArgs e)
        {
            // Reacts only when at least one Alternate is among the objects whose input status
            // changed.
            if (e.BusinessObjects.OfType<Alternate>().Any())
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshItems));
        }

        /// <summary>
        ///     Clears all non-base alternates as checkbox items and adds them again, checking
        ///     the checkbox and setting the sort order according to the alternates' data.
        /// </summary>
        private void RefreshItems()
        {
            // A refresh queued through BeginInvoke can arrive after the control is disposed; it
            // then does nothing.
            if (IsDisposed)
                return;

            // The empty key for the base orders before any non-empty code; e.g. a base with codes
            // B and A yields Base, A, B.
            AlternateCheckboxItem[] items = AlternateFactory.GetFactory().GetBusinessObjects(mJob)
                                                            .OfType<Alternate>()
                                                            .OrderBy(x => x.IsBase ? string.Empty : x.Code) // Base always sorts first
                                                            .ToList()
                                                            .Select(x => new AlternateCheckboxItem(x))
                                                            .ToArray();

            // Items are replaced wholesale, so any checks not yet applied through a close-up are
            // discarded on every refresh.
            cboAlternates.Properties.Items.Clear();
            cboAlternates.Properties.Items.AddRange(items);
            cboAlternates.Properties.DropDownRows = 10; // this keeps the alternates inside the control, instead of a huge drop down

            cboAlternates.Enabled = GetIsEnabled();
            cboAlternates.ToolTip = cboAlternates.Text;
            // The host shows the combo text as its tooltip only while the combo is disabled, and
            // clears it otherwise.
            mHost.ToolTipText = cboAlternates.Enabled ? null : cboAlternates.Text;

            // refresh the control, so the DefaultSize is automatically determined
            mRegisterForm.MainToolBar.PerformLayout();
        }

        protected override Size DefaultSize
        {
            get
            {
                // The base Control constructor can read DefaultSize before this class's
                // constructor creates cboAlternates, hence the null check.
                if (cboAlternates == null) return base.DefaultSize;

                Size bestSize = cboAlternates.CalcBestSize();

                // Width is never below the combo's minimum; e.g. a best width of 20 with a
                // 30-pixel minimum becomes 30.
                if (bestSize.Width < cboAlternates.MinimumSize.Width)
                    bestSize.Width = cboAlternates.MinimumSize.Width;

                // Width counts from the combo's left edge, so the docked label's width is
                // included.
                return new Size(cboAlternates.Left + bestSize.Width, cboAlternates.Height);
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // Until the constructor has created the combo, base sizing is used.
            if (cboAlternates == null) return base.GetPreferredSize(proposedSize);

            Size preferredSize = cboAlternates.CalcBestSize();
            // Adds the label's width and horizontal margin to the combo's best size; e.g. a
            // 120-pixel combo and a 70-pixel label with no margin give 190.
            preferredSize.Width += (lblScenario.Width + lblScenario.Margin.Horizontal);
            return preferredSize;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // mHost is null until Init, and the constructor's Size assignment can already raise a
            // resize; the label hides when the host is narrower than the combo minimum plus the
            // label, e.g. below 100 pixels for 30 plus 70.
            if (mHost != null)
                lblScenario.Visible = mHost.Width >= cboAlternates.MinimumSize.Width + lblScenario.Width;
        }

        private bool GetIsEnabled()
        {
            // Disabled outright once the job's original budget is established; otherwise the
            // ActivateAlternateScenario action decides, and if the form has no such action the
            // combo stays enabled.
            bool result = !mJob.IsOriginalBudgetEstablished;

            if (result)
            {
                SecurityServices.Action activationAction = ActionRepository.Instance.GetAction(mRegisterForm, "ActivateAlternateScenario");
                if (activationAction != null)
                {
                    var actionInvoker = new BusinessObjectActionEventArgs(activationAction,
                                                                          mRegisterForm,
                                                                          null,
                                                                          InterfaceFlags.Normal,
                                                                          mJob,
                                                                          null,
                                                                          null,
                                                                          null,
                                                                          null);

                    result = activationAction.GetIsEnabled(mRegisterForm, null, null, actionInvoker);
                }
            }

            return result;
        }

        private void HandleAlternatesCloseUp(object sender, CloseUpEventArgs e)
        {
            // A true result means some change was rejected, so the list is rebuilt from the
            // factory's current alternates.
            if (HandleAlternatesCloseUp(mJob, cboAlternates.Properties, e))
                RefreshItems();
        }

        /// <summary>
        /// Works from the repository item rather than this control's fields, so any checked combo
        /// for a job can be passed; returns true only when some change was rejected.
        /// </summary>
        internal static bool HandleAlternatesCloseUp(Job job, RepositoryItemCheckedComboBoxEdit comboBoxEdit, CloseUpEventArgs e)
        {
            bool valuesRejected = false;
            bool hasActivations = false;

            // A cancelled close-up changes nothing and reports no rejection.
            if (!e.AcceptValue)
                return valuesRejected;

            List<AlternateCheckboxItem> gridItems = GetAlternateCheckboxItems(comboBoxEdit);
            ArrayList changeList = new ArrayList();

            foreach (AlternateCheckboxItem checkedItem in gridItems)
            {
                Alternate alternate = checkedItem.Alternate;
                // The base alternate is skipped, so its check state is never sent.
                if (!alternate.IsBase)
                {
                    bool isActive = checkedItem.CheckState == CheckState.Checked;

                    if (isActive != alternate.IsActive)
                    {
                        // A read-only IsActive marks the result rejected but the loop goes on, so
                        // other alternates can still change.
                        if (alternate.IsColumnReadOnly("IsActive", InputSource.Normal))
                        {
                            valuesRejected = true;
                        }
                        else
                        {
                            // A failed deactivate or activate validation clears every change
                            // gathered so far and stops the loop, so nothing is applied; e.g. with
                            // A and B changed and B failing, A's change is dropped too.
                            if (!isActive && !AlternateFactory.GetFactory().ValidateAlternateDeactivate(alternate, true))
                            {
                                valuesRejected = true;
                                changeList.Clear();
                                break;
                            }

                            if (isActive && !AlternateFactory.GetFactory().ValidateAlternateActivate(alternate, true))
                            {
                                valuesRejected = true;
                                changeList.Clear();
                                break;
                            }

                            if (isActive)
                                hasActivations = true;

                            // Each entry records the alternate's UID with the inverse of the
                            // checked state followed by the checked state.
                            changeList.Add(new ColumnChangeInfo(alternate.UID, !isActive, isActive));
                        }
                    }
                }
            }

            // All gathered changes go out in one IsActive column-change request; if any is an
            // activation, PromptAlternateActivate runs first, and a false result sends nothing and
            // counts as rejected.
            if (changeList.Count > 0)
            {
                if (hasActivations && !AlternateFactory.GetFactory().PromptAlternateActivate(job))
                {
                    valuesRejected = true;
                }
                else
                {
                    BusinessObjectRequestManager.RequestColumnChange(job, AlternateFactory.GetFactory(),
                                                                     InputSource.Normal, "IsActive",
                                                                     -1, changeList, null);
                }
            }

            return valuesRejected;
        }

        /// <summary>
        ///     The underlying <see cref="CheckedListBoxItemCollection"/> enumeration sometimes throws 
        ///     InvalidOperationException.
        ///     This method attempts the retrieval on 3 separate occasions. If all fail, it returns 
        ///     an empty list.
        /// </summary>
        private static List<AlternateCheckboxItem> GetAlternateCheckboxItems(RepositoryItemCheckedComboBoxEdit comboBoxEdit)
        {
            List<AlternateCheckboxItem> gridItems = null;
            int tries = 0;
            // ++tries runs only while gridItems is still null, so at most three attempts are made:
            // tries reaches 4 after a third failure and the loop stops.
            while (gridItems == null && ++tries <= 3)
            {
                try
                {
                    gridItems = comboBoxEdit.Items.OfType<AlternateCheckboxItem>().ToList();
                }
                catch (InvalidOperationException ioe)
                {
                    LogManager.Log(Level.Warning, $"Failed to retrieve AlternateCheckboxItem list (attempt #{tries}): {ioe}");
                }
            }

            // An empty list leaves the caller with no changes to send and no rejection to report.
            return gridItems ?? new List<AlternateCheckboxItem>();
        }
    }
}
