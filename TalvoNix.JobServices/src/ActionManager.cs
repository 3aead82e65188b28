using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTab;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Action = TalvoNix.SecurityServices.Action;
using Control = System.Windows.Forms.Control;
using ControlType = TalvoNix.SecurityServices.ControlType;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Responsible for building the menu system and maintaining the action stack.
    /// </summary>
    public class ActionManager : DisposableBaseController, IActionManager
    {
        public class ManagedConsumer
        {
            IActionConsumer mConsumer;
            GridViewEx mView;
            RegisterController mController;

            public ManagedConsumer(IActionConsumer consumer)
            {
                mConsumer = consumer;
                mView = null;
                mController = null;
            }

            public ManagedConsumer(IActionConsumer consumer, GridViewEx view, RegisterController controller)
            {
                mConsumer = consumer;
                mView = view;
                mController = controller;
            }

            public IActionConsumer Consumer
            {
                get
                {
                    return mConsumer;
                }
            }

            public GridViewEx View
            {
                get
                {
                    return mView;
                }
                internal set
                {
                    mView = value;
                }
            }

            public RegisterController Controller
            {
                get
                {
                    return mController;
                }
            }

            public Job Job
            {
                get
                {
                    return mController?.Job ?? DialogManager.Instance.GetFormUIJob(mConsumer as Form);
                }
            }

            public bool IsReadOnlyView
            {
                get
                {
                    return View != null && View.ReadOnly;
                }
            }

            /// <summary>
            /// Decides whether this consumer should receive commands for the given interface. A
            /// consumer with no grid view, such as the form itself, is always active. A grid
            /// consumer is active only when its grid is really on screen: every parent is visible,
            /// it sits on the selected tab page, and it is not in an unfocused or floating docking
            /// panel. No other grid may hold the focus instead of it, and it must own the focused
            /// view when the consumer needs focus.
            /// </summary>
            public bool GetIsActive(ActionManager manager, InterfaceFlags chosenInterface)
            {
                bool isActive = View == null;
                if (!isActive)
                {
                    // During an update pass, CacheSelectedObjects has already stored an entry for
                    // every active grid consumer. The walk up the parents is therefore skipped,
                    // which keeps a full menu pass cheap.
                    if (manager.mIsUpdatingActionAvailability)
                    {
                        isActive = manager.mCachedSelectedObjects.Contains(this);
                    }
                    else
                    {
                        // Must recurse to find out if any of the parents are not visible.
                        bool visible = true;
                        for (Control parent = View.GridControlEx.Parent; parent != null && visible; parent = parent.Parent)
                        {
                            visible = parent.Visible;

                            // Check for TabControls since it is faster than checking for DockingForm.
                            if (parent is TabPageEx)
                            {
                                // make sure we are really visible.
                                visible = parent.Parent != null && ((TabControlEx)parent.Parent).SelectedTabPage == parent;
                            }
                            else if(chosenInterface != InterfaceFlags.ContextMenu && parent is ControlContainer)
                            {
                                if (!View.GridControl.IsFocused)
                                {
                                    // not visible for regular interface for a docking window.
                                    visible = false;
                                }
                                else if (parent.TopLevelControl is FloatForm)
                                {
                                    // not visible for regular interface for a floating window.
                                    visible = false;
                                }
                            }
                        }

                        // now check to see if the grid is focused.
                        if (visible && !View.GridControl.IsFocused && manager.mManagedConsumers.Any(x => x != this && x.View != null && x.View.GridControl.IsFocused))
                        {
                            visible = false;
                        }

                        // now get the focused view so we know where to get our information.
                        if (visible)
                        {
                            GridViewEx focusedView = (GridViewEx)View.GridControlEx.FocusedView;

                            // If the form has an edit panel and the grid control doesn't have a focus and the grid view doesn't have an open editor,
                            // return false because keyboard shortcuts inside the form (like ctrl N for new) can appear.
                            if (manager.mForm is IRecordDialog && !View.GridControlEx.Focused && focusedView?.ActiveEditor == null)
                            {
                                isActive = false;
                            }
                            else
                            {
                                // SourceView covers detail (child) views cloned from this pattern
                                // view. A focused detail view still counts as this consumer's
                                // view.
                                isActive = !mConsumer.IsFocusRequired || focusedView == View || focusedView.SourceView == View;
                            }
                        }
                    }
                }
                return isActive;
            }
        }

        class ActionControlInfo
        {
            private ToolStripItem mMenuCommand;
            private ToolStripItem mToolBarButton;
            private ToolStripItem mContextMenuCommand;

            public List<BarItem> RibbonButtons { get; } = new List<BarItem>();

            public ActionControlInfo()
            {
            }

            public ToolStripItem MenuCommand
            {
                get
                {
                    return mMenuCommand;
                }
                set
                {
                    mMenuCommand = value;
                }
            }

            public ToolStripItem ToolBarButton
            {
                get
                {
                    return mToolBarButton;
                }
                set
                {
                    mToolBarButton = value;
                }
            }

            public ToolStripItem ContextMenuCommand
            {
                get
                {
                    return mContextMenuCommand;
                }
                set
                {
                    mContextMenuCommand = value;
                }
            }
        }

        /// <summary>
        /// Links one action definition to every consumer that exposes it. The first consumer is
        /// held in mFirstConsumer on its own, and the list and map are only created when a second
        /// consumer arrives. After that, mFirstConsumer is null, and that null is how every member
        /// tells which mode it is in.
        /// </summary>
        class ActionConsumerInfo
        {
            Action mAction;
            ManagedConsumer mFirstConsumer;
            List<ManagedConsumer> mAllConsumers;
            ListDictionary mActionsByConsumer;

            public ActionConsumerInfo(ManagedConsumer consumer, Action action)
            {
                mFirstConsumer = consumer;
                mAction = action;
            }

            public Action Action
            {
                get
                {
                    return mAction;
                }
            }

            public ManagedConsumer FirstConsumer
            {
                get
                {
                    return mFirstConsumer;
                }
            }

            /// <summary>
            /// Switches from single-consumer mode to list mode on the first call. Later calls on
            /// the same instance skip the conversion because mFirstConsumer is already null.
            /// </summary>
            public void AddConsumer(ManagedConsumer managed, Action action)
            {
                // create the all consumers list, add the first one, and add the new one.
                if (mFirstConsumer != null)
                {
                    mAllConsumers = new List<ManagedConsumer>();
                    mAllConsumers.Add(mFirstConsumer);
                    mActionsByConsumer = new ListDictionary();
                    mActionsByConsumer.Add(mFirstConsumer, mAction);
                    mFirstConsumer = null;
                }

                if (!mAllConsumers.Contains(managed))
                {
                    mAllConsumers.Add(managed);
                }

                // only add this action if it is greater than or equal to the current action.
                if (!mActionsByConsumer.Contains(managed) ||
                    action.TypeOfConsumer.IsSubclassOf(((Action)mActionsByConsumer[managed]).TypeOfConsumer))
                {
                    mActionsByConsumer[managed] = action;
                }
            }

            /// <summary>
            /// Returns the active consumer to receive the command, or null if none is active. The
            /// first active consumer is taken by default. It is replaced by a later consumer whose
            /// grid has the focus when the current choice's grid does not. For context menus, a
            /// grid consumer also replaces one with no view.
            /// </summary>
            public ManagedConsumer GetActiveConsumer(ActionManager manager, InterfaceFlags chosenInterface)
            {
                ManagedConsumer activeConsumer = null;
                foreach (ManagedConsumer consumer in GetAllConsumers())
                {
                    if (consumer.GetIsActive(manager, chosenInterface))
                    {
                        // picks the first holder if this is the first consumer or adjust if a grid is focused vs one that isn't.
                        if (activeConsumer == null || ((activeConsumer.View != null &&
                            !activeConsumer.View.GridControl.Focused && consumer.View != null && consumer.View.GridControl.Focused) ||
                            (activeConsumer.View == null && chosenInterface == InterfaceFlags.ContextMenu && consumer.View != null)))
                        {
                            activeConsumer = consumer;
                        }
                    }
                }

                return activeConsumer;
            }

            /// <summary>
            /// In single-consumer mode, the one stored action is returned for any consumer passed
            /// in.
            /// </summary>
            public Action GetActionForConsumer(ManagedConsumer managed)
            {
                if (mFirstConsumer == null)
                {
                    return (Action)mActionsByConsumer[managed];
                }
                return mAction;
            }

            /// <summary>
            /// A parent menu with no active consumer stays shown if at least one consumer is a
            /// top-level (non-detail) grid with a controller. This keeps grid menus from
            /// disappearing when the grid merely loses the focus.
            /// </summary>
            public bool IsVisibleByDefault
            {
                get
                {
                    return GetAllConsumers().Any(consumer => consumer.View != null && !consumer.View.IsDetailView && consumer.Controller != null);
                }
            }

            private IEnumerable<ManagedConsumer> GetAllConsumers()
            {
                if (mFirstConsumer == null)
                {
                    return mAllConsumers;
                }
                return new ManagedConsumer[] { mFirstConsumer };
            }
        }

        /// <summary>
        /// Non-Action arguments always compare as -1.
        /// </summary>
        class ActionToolBarComparer : IComparer
        {
            /// <summary>Custom comparer for the ActionToolBar class:
            ///		For sorting the toolbar:
            ///			both X & Y = positive
            ///				X < Y
            ///				Y < X
            ///				X = Y (impossible since toolbar indexes must be unique)
            ///			both X & Y = 0
            ///				X = Y
            ///			X less than 0, Y greater than or equal to 0
            ///				X < Y (regardless of value)
            ///			Y less than 0, X greater than or equal to 0
            ///				Y < X (regardless of value)
            ///			both X & Y negative
            ///				X < Y
            ///				Y < X
            ///				X = Y (impossible since toolbar indexes must be unique)
            /// </summary>
            public int Compare(object x, object y)
            {
                int result = -1;
                if ((x is Action) && (y is Action))
                {
                    return ((Action)x).ToolBarIndex.CompareTo(((Action)y).ToolBarIndex);
                }
                return result;
            }
            public static readonly ActionToolBarComparer Instance = new ActionToolBarComparer();
        }

        const string MRUPrefix = "MRU_";

        private static ImageList mImageList;
        private static Hashtable mImageIndices;
        [NonDisposable(SetToNull = true)]
        private HDBaseForm mForm;
        [NonDisposable(SetToNull = true)]
        private List<ManagedConsumer> mManagedConsumers = new List<ManagedConsumer>();
        [NonDisposable(SetToNull = true)]
        private Dictionary<object, ActionConsumerInfo> mActionConsumerInfosByControl = new Dictionary<object, ActionConsumerInfo>();
        private Dictionary<Action, ActionConsumerInfo> mActionConsumerInfosByAction = new Dictionary<Action, ActionConsumerInfo>();
        private Dictionary<string, ActionConsumerInfo> mActionConsumerInfosByActionID = new Dictionary<string, ActionConsumerInfo>();
        private Dictionary<string, ActionControlInfo> mControlsByActionFullID = new Dictionary<string, ActionControlInfo>();
        private Dictionary<string, ActionControlInfo> mControlsByActionID = new Dictionary<string, ActionControlInfo>();
        private ListDictionary mCachedSelectedObjects = new ListDictionary();
        private ListDictionary mCachedSelectedColumnNames = new ListDictionary();
        private ListDictionary mContextMenuActionIdentifiersByGrid = new ListDictionary();
        private Dictionary<object, RibbonActionInfo> mRibbonLayoutInfosByControl = new Dictionary<object, RibbonActionInfo>();
        private List<TabControlEx> mTabControls = new List<TabControlEx>();
        private List<GridControlEx> mGridControls = new List<GridControlEx>();
        [NonDisposable(SetToNull = true)]
        private List<GridViewEx> mGridViews = new List<GridViewEx>();
        private Action<bool> mUpdateActionAvailabilityHandler;
        private EventHandler mMenuItemClickHandler;
        private EventHandler mContextMenuItemClickHandler;
        private EventHandler mToolBarButtonClickHandler;
        private bool mHasGridConsumers = false;
        private bool mIsSubscribedToDockManager;
        private bool mIsUpdateActionAvailabilityInvoked;
        private bool mIsUpdatingActionAvailability;
        private List<string> mErrorsShown = new List<string>();
        private Dictionary<string, string> mKeyTipCollection;
        private bool mIsAllowedToUpdateActions = true;

        public bool IsAllowedToUpdateOpenColumnHeaderMenus { get; set; } = true;

        public delegate void BooleanActionEventHandler(BusinessObjectActionEventArgs e, ref bool currentValue);

        /// <summary>An event that checks if an action is enabled.</summary>
        public event BooleanActionEventHandler IsActionEnabled;

        /// <summary>An event that checks if an action is visible.</summary>
        public event BooleanActionEventHandler IsActionVisible;

        /// <summary>An event that should happen before any other event handlers are executed.</summary>
        public event EventHandler RequestCommitChanges;

        /// <summary>
        /// The image list is static and shared by every manager. Its size comes from the global
        /// icon size, and it is rebuilt whenever the visual style changes.
        /// </summary>
        static ActionManager()
        {
            mImageList = new ImageList { ImageSize = ImageUtility.IconSize };
            mImageIndices = new Hashtable();

            VisualStyleHelper.VisualStyleChanged += new EventHandler(HandleVisualStyleChangedStatic);
        }

        /// <summary>Constructor.</summary>
        /// <param name="owner">The form that manages the actions.</param>
        public ActionManager(HDBaseForm owner)
        {
            mForm = owner;
            Action.Changed += HandleActionChanged;
            // Clipboard changes are only tracked when the network is up. They can change whether
            // paste-like actions are enabled.
            if (DataAccessManager.IsNetworkAlive)
            {
                BusinessObjectManager.Instance.ClipboardDataChanged += HandleClipboardDataChanged;
            }

            // delegates
            mUpdateActionAvailabilityHandler = UpdateActionAvailability;
            mMenuItemClickHandler = new EventHandler(HandleMenuItemClick);
            mContextMenuItemClickHandler = new EventHandler(HandleContextMenuItemClick);
            mToolBarButtonClickHandler = new EventHandler(HandleToolBarButtonClick);
            mForm.VisibleChanged += new EventHandler(HandleSelectedGridChanged);
            mForm.AboutToDispose += HandleFormAboutToDispose;
            VisualStyleHelper.VisualStyleChanged += new EventHandler(HandleVisualStyleChanged);
            AddActionConsumer(mForm);
        }

        /// <summary>
        /// The visual-style handler is unsubscribed here, before disposal, because the static event
        /// would otherwise keep this manager and its form alive.
        /// </summary>
        private void HandleFormAboutToDispose(object sender, EventArgs e)
        {
            mForm.AboutToDispose -= HandleFormAboutToDispose;
            VisualStyleHelper.VisualStyleChanged -= new EventHandler(HandleVisualStyleChanged);
        }

        /// <summary>Disposes of resources for this class.</summary>
        public override void HDDispose()
        {
            Action.Changed -= HandleActionChanged;
            BusinessObjectManager.Instance.ClipboardDataChanged -= HandleClipboardDataChanged;
            base.HDDispose();
        }

        /// <summary>
        /// Caption changes update only the menu item. Toolbar tooltips and ribbon captions are left
        /// as they are.
        /// </summary>
        private void HandleActionChanged(object sender, EventArgs e)
        {
            Action action = (Action)sender;
            ToolStripMenuItem menuCommand = (ToolStripMenuItem)GetActionControlInfo(action.FullIdentifier, true).MenuCommand;
            if (menuCommand != null)
            {
                menuCommand.Text = action.Caption;
                UpdateActionAvailability();
            }
        }

        private void HandleClipboardDataChanged(object sender, EventArgs e)
        {
            if (mHasGridConsumers)
            {
                UpdateActionAvailability();
            }
        }

        /// <summary>Add an action consumer to the form.</summary>
        /// <param name="consumer">The consumer which can consume actions.</param>
        public void AddActionConsumer(IActionConsumer consumer)
        {
            mManagedConsumers.Add(new ManagedConsumer(consumer));
        }

        /// <summary>Remove an action consumer from the form.</summary>
        /// <param name="consumer">The consumer which no longer consume actions.</param>
        public void RemoveActionConsumer(IActionConsumer consumer)
        {
            for (int i = 0; i < mManagedConsumers.Count; i++)
            {
                if (mManagedConsumers[i].Consumer == consumer)
                {
                    mManagedConsumers.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>Add a grid with a controller and a grid consumer to the form.</summary>
        /// <param name="consumer">The consumer which consumes a selected object and a controller.</param>
        /// <param name="view">The grid containing the selected object.</param>
        /// <param name="controller">The controller for the object.</param>
        /// <returns>The managed consumer created.</returns>
        public ManagedConsumer AddActionConsumer(IActionConsumer consumer, GridViewEx view, RegisterController controller)
        {
            mHasGridConsumers = true;
            ManagedConsumer managed = new ManagedConsumer(consumer, view, controller);

            mManagedConsumers.Add(managed);
            AddGridView(view);

            return managed;
        }

        /// <summary>
        /// The old view's editor events are unsubscribed, but the new view is not subscribed here,
        /// and grid-control subscriptions are kept.
        /// </summary>
        public void ChangeGridView(ManagedConsumer managed, GridViewEx view)
        {
            if (managed.View != null)
            {
                RemoveGridView(managed.View);
            }
            managed.View = view;
        }

        /// <summary>
        /// Each grid control and each tab control is subscribed once. The dock manager is
        /// subscribed once per manager, and only when a grid sits inside a container that is not a
        /// tab control.
        /// </summary>
        private void AddGridView(GridViewEx view)
        {
            if (!mGridControls.Contains(view.GridControlEx))
            {
                mGridControls.Add(view.GridControlEx);
                view.GridControlEx.FocusedCellChanged += new GridControlEx.FocusedCellChangedHandler(HandleFocusedCellChanged);
                view.GridControlEx.Enter += new System.EventHandler(HandleSelectedGridChanged);
                view.GridControlEx.GotFocus += new System.EventHandler(HandleSelectedGridChanged);
                view.GridControlEx.Leave += new System.EventHandler(HandleSelectedGridChanged);

                // see if this grid is in a tab control
                for (Control control = view.GridControlEx.Parent; control != null; control = control.Parent)
                {
                    // Subscribe to a the tab control if there is one.
                    if (control is TabControlEx)
                    {
                        TabControlEx tab = (TabControlEx)control;
                        if (!mTabControls.Contains(tab))
                        {
                            mTabControls.Add(tab);
                            tab.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(HandleSelectedGridChanged);
                        }
                    }
                    // Subscribe to the docking event if it isn't subscribed to yet.
                    else if (!mIsSubscribedToDockManager && mForm is IDockingForm)
                    {
                        DockManager manager = ((IDockingForm)mForm).DockManager;
                        if (manager != null)
                        {
                            manager.ActivePanelChanged += new ActivePanelChangedEventHandler(HandleActivePanelChanged);
                            manager.EndDocking += new EndDockingEventHandler(HandleEndDocking);
                            mIsSubscribedToDockManager = true;
                        }
                    }
                }
            }

            if (!mGridViews.Contains(view))
            {
                mGridViews.Add(view);
                // Subscribe to cell column Editor open/close
                view.ShownEditor += DispatchShownAndHiddenEditor;
                view.HiddenEditor += DispatchShownAndHiddenEditor;
            }
        }

        private void RemoveGridView(GridViewEx view)
        {
            if (mGridViews.Contains(view))
            {
                mGridViews.Remove(view);
                view.ShownEditor -= DispatchShownAndHiddenEditor;
                view.HiddenEditor -= DispatchShownAndHiddenEditor;
            }
        }
        private bool IsDockingInProgress
        {
            get
            {
                DockManager manager = (this.mForm as IDockingForm)?.DockManager;
                if (manager != null)
                {
                    return manager.Panels.Any(panel => panel.State == DockPanelState.Docking);
                }
                return false;
            }
        }

        private void HandleSelectedGridChanged(object sender, System.EventArgs e)
        {
            UpdateActionAvailability();
        }

        private void HandleActivePanelChanged(object sender, ActivePanelChangedEventArgs e)
        {
            UpdateActionAvailability();
        }

        private void HandleEndDocking(object sender, EndDockingEventArgs e)
        {
            UpdateActionAvailability(true);
        }

        /// <summary>
        /// While a grid is updating, focus changes would trigger many passes, so they are ignored
        /// until it settles.
        /// </summary>
        private void HandleFocusedCellChanged(GridControlEx sender, GridViewEx focusedView, GridColumn focusedColumn)
        {
            if (!sender.IsUpdateInProgress)
            {
                UpdateActionAvailability();
            }
        }

        private void DispatchShownAndHiddenEditor(object sender, EventArgs e)
        {
            // Update Action Availability only if grid is is not busy.
            GridViewEx view = sender as GridViewEx;
            if (view != null && !view.GridControlEx.IsUpdateInProgress)
            {
                UpdateActionAvailability();
            }
        }

        /// <summary>
        /// Returns null when there is no consumer, or for a non-grid consumer outside an update
        /// pass. During a pass it returns the cached value, which may itself be null.
        /// </summary>
        private ArrayList GetSelectedObjects(ManagedConsumer managed)
        {
            ArrayList selectedObjects = null;

            if (managed != null)
            {
                if (mIsUpdatingActionAvailability)
                {
                    selectedObjects = (ArrayList)mCachedSelectedObjects[managed];
                }
                else if (managed.Controller != null)
                {
                    selectedObjects = managed.Controller.GetSelectedBusinessObjects(managed.View.IsDetailView, false);
                }
            }
            return selectedObjects;
        }

        /// <summary>
        /// With block selection, this returns the first name of each selected block column.
        /// Otherwise it returns the focused column's field name, or null when no column is focused.
        /// </summary>
        private ArrayList GetSelectedColumnNames(ManagedConsumer managed)
        {
            ArrayList selectedColumnNames = null;

            if (managed != null)
            {
                if (mIsUpdatingActionAvailability)
                {
                    selectedColumnNames = (ArrayList)mCachedSelectedColumnNames[managed];
                }
                else if (managed.View != null)
                {
                    GridViewEx view = managed.View;
                    // This is not thread-safe. Create a temporary variable to hold the focused view.
                    if (view.IsDetailView && (view.GridControlEx.FocusedView != null) && view.GridControlEx.FocusedView.IsDetailView)
                    {
                        view = (GridViewEx)view.GridControlEx.FocusedView;
                    }

                    if (view.GridControlEx.IsBlockSelectEnabled)
                    {
                        List<string[]> blockColumnNames = view.BlockSelector.GetColumns();
                        if (blockColumnNames != null)
                        {
                            blockColumnNames.ForEach(column =>
                            {
                                if (selectedColumnNames == null)
                                {
                                    selectedColumnNames = new ArrayList(blockColumnNames.Count);
                                }
                                selectedColumnNames.Add(column[0]);
                            }
                            );
                        }
                    }
                    else if (view.FocusedColumn != null)
                    {
                        selectedColumnNames = new ArrayList();
                        selectedColumnNames.Add(view.FocusedColumn.FieldName);
                    }
                }
            }

            return selectedColumnNames;
        }

        public ToolStripItem GetMenuCommand(string id)
        {
            return GetActionControlInfo(id, false).MenuCommand;
        }

        public ToolStripItem GetToolBarButton(string id)
        {
            return GetActionControlInfo(id, false).ToolBarButton;
        }

        public ToolStripItem GetContextMenuCommand(string id)
        {
            return GetActionControlInfo(id, false).ContextMenuCommand;
        }

        public BarItem[] GetRibbonButtons(string id)
        {
            return GetActionControlInfo(id, false).RibbonButtons.ToArray();
        }

        /// <summary>
        /// This never returns null. A missing entry is created empty, so lookups of unknown IDs
        /// return null controls.
        /// </summary>
        ActionControlInfo GetActionControlInfo(string id, bool isFullID)
        {
            Dictionary<string, ActionControlInfo> dictionary = isFullID ? mControlsByActionFullID : mControlsByActionID;
            ActionControlInfo info;
            if (!dictionary.TryGetValue(id, out info))
            {
                info = new ActionControlInfo();
                dictionary.Add(id, info);
            }
            return info;
        }

        /// <summary>
        /// Gets or sets a boolean value stating whether changes made to Actions in the controller
        /// will be updated.
        /// There are occasions where we need to check against the menu only once after a change.
        /// Using this variable, we can decide whether to check the menu or not.
        /// Ensure to set IsAllowedToUpdateActions back to true after the process is done.
        /// </summary>
        public bool IsAllowedToUpdateActions
        {
            get { return mIsAllowedToUpdateActions; }
            set { mIsAllowedToUpdateActions = value; }
        }

        /// <summary>Update the action availability based on what is selected.</summary>
        public void UpdateActionAvailability()
        {
            UpdateActionAvailability(false);
        }

        /// <summary>Update the action availability based on what is selected.</summary>
        /// <param name="ignoreDockingInProgress">A boolean flag which is true if we do not must check for pending docking operations.</param>
        private void UpdateActionAvailability(bool ignoreDockingInProgress)
        {
            // Every early return below leaves the menus as they are. A hidden or handle-less form
            // is simply refreshed on a later trigger, such as VisibleChanged.
            if (IsHDDisposed || mForm == null || !mForm.IsHandleCreated || !mForm.Visible)
            {
                // There is nothing to do if this controller or form is disposed, or the form does not have a handle created (for some reason),
                // or if the form is not visible.
                return;
            }

            // Make sure we are on the thread that owns the UI.
            if (GuiThreadInvoker.InvokeRequired)
            {
                // Prevent multiple invocations.
                if (mIsUpdateActionAvailabilityInvoked)
                {
                    return;
                }
                mIsUpdateActionAvailabilityInvoked = true;
                GuiThreadInvoker.BeginInvoke(mUpdateActionAvailabilityHandler, new object[] { ignoreDockingInProgress });
                return;
            }
            mIsUpdateActionAvailabilityInvoked = false;

            // This guard blocks re-entry. Changing Visible or Enabled on menu items raises events
            // that call back into this method.
            if (mIsUpdatingActionAvailability || !mIsAllowedToUpdateActions)
            {
                return;
            }

            // A pass run mid-drag would read a transient focus and visibility state. EndDocking
            // triggers the pass again with ignoreDockingInProgress set to true.
            if (!ignoreDockingInProgress && IsDockingInProgress)
            {
                return;
            }

            try
            {
                mIsUpdatingActionAvailability = true;

                // reused variables to minimize object overhead.
                BusinessObjectActionEventArgs reusedArgs =
                    new BusinessObjectActionEventArgs(null, mForm, null, InterfaceFlags.None, null, null, null, null, null);

                // Cache selected objects for this operation (this is important to speed up action checking.
                // Furthermore, determining selected objects is NOT free.
                CacheSelectedObjects(InterfaceFlags.Menu);

                // update the menu using a MenuSafeControl
                bool useBackstagePanel = false;
                if (mForm.MenuControlEx != null && mForm.MenuControlEx.Parent != null)
                {
                    // update the Menu
                    foreach (ToolStripItem item in mForm.MenuControlEx.Items)
                    {
                        RecurseUpdateMenuAvailability(item, reusedArgs, InterfaceFlags.Menu);
                    }
                    // Find out if we want to use the 'File' tab in the Ribbon or only the menu items.
                    useBackstagePanel = CleanMenus(mForm.MenuControlEx.Items);
                    // The classic menu is only used as a source of visibility state. It is then
                    // hidden, and the ribbon is always shown in its place, which is why
                    // useBackstagePanel is forced to true afterwards.
                    mForm.MenuControlEx.Visible = false;
                    mForm.SetRibbonVisibility(useBackstagePanel);
                    useBackstagePanel = true;
                    mForm.RibbonEx.ToolbarLocation = RibbonQuickAccessToolbarLocation.Default;
                    mForm.RibbonEx.Manager.UseAltKeyForMenu = true;
                    mForm.RibbonEx.AllowKeyTips = true;
                }
                if (mForm.MainToolBar != null && mForm.MainToolBar.Parent != null)
                {
                    mForm.MainToolBar.Visible = false;
                }

                // Now, let the RibbonControl know that the File menu is being used, along with the Ribbon buttons.
                if (mForm.Ribbon != null && useBackstagePanel)
                {
                    UpdateRibbonAvailability(reusedArgs);
                    CleanRibbon();
                }

                // update the context menus
                foreach (GridControlEx grid in mGridControls)
                {
                    // Cache selected objects for this operation (this is important to speed up action checking.
                    // Furthermore, determining selected objects is NOT free.
                    CacheSelectedObjects(InterfaceFlags.ContextMenu);

                    // This is to prevent the recursive 'Shown' event which can be triggered when we show/hide menu items.
                    if (!IsAllowedToUpdateOpenColumnHeaderMenus && grid.ContextMenuStrip.Visible)
                    {
                        var hitInfo = grid.ContextMenuStrip.Tag as GridHitInfo;
                        if (hitInfo != null && hitInfo.InColumn)
                            continue;
                    }

                    bool updateContextMenuLayout = grid.ContextMenuStrip.Visible;

                    if (updateContextMenuLayout)
                    {
                        // this is MUCH faster
                        grid.ContextMenuStrip.SuspendLayout();
                    }

                    try
                    {
                        foreach (ToolStripItem item in grid.ContextMenuStrip.Items)
                        {
                            RecurseUpdateMenuAvailability(item, reusedArgs, InterfaceFlags.ContextMenu);
                        }
                        CleanMenus(grid.ContextMenuStrip.Items);
                    }
                    finally
                    {
                        if (updateContextMenuLayout)
                        {
                            // this is MUCH faster
                            grid.ContextMenuStrip.ResumeLayout();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // mErrorsShown is kept sorted, and ~index is the insertion point. Each distinct
                // message is logged and shown once for the life of the manager, so a failure that
                // repeats on every focus change does not flood the user.
                int index = mErrorsShown.BinarySearch(ex.Message);
                if (index < 0)
                {
                    LogManager.Log(ex);
                    ErrorHandler.Instance.ShowError(UIContent.ActionManagerErrorUnexpected, ex.ToString());
                    mErrorsShown.Insert(~index, ex.Message);
                }
            }
            finally
            {
                // clear memory to help garbage collection.
                mCachedSelectedObjects.Clear();
                mCachedSelectedColumnNames.Clear();
                mIsUpdatingActionAvailability = false;
            }
        }

        /// <summary>
        /// Precondition: this is called inside UpdateActionAvailability's try block, whose finally
        /// resets the flag and clears both caches. A null entry, meaning no controller or no
        /// focused column, is stored as a key just like a real list.
        /// </summary>
        void CacheSelectedObjects(InterfaceFlags chosenInterface)
        {
            mIsUpdatingActionAvailability = false;
            mCachedSelectedObjects.Clear();
            mCachedSelectedColumnNames.Clear();
            foreach (ManagedConsumer managed in mManagedConsumers)
            {
                if (managed.View != null && managed.GetIsActive(this, chosenInterface))
                {
                    mCachedSelectedObjects[managed] = GetSelectedObjects(managed);
                    mCachedSelectedColumnNames[managed] = GetSelectedColumnNames(managed);
                }
            }
            mIsUpdatingActionAvailability = true;
        }

        /// <summary>
        /// Recursively updates the availability of actions.
        /// </summary>
        /// <param name="item">The current ToolStrip item.</param>
        /// <param name="reusedArgs">The reused action arguments.</param>
        /// <param name="chosenInterface">The interface being updated.</param>
        private void RecurseUpdateMenuAvailability(ToolStripItem item, BusinessObjectActionEventArgs reusedArgs, InterfaceFlags chosenInterface)
        {
            ToolStripMenuItem container = item as ToolStripMenuItem;
            // Cache control information and determine if there is anything to do.
            ActionConsumerInfo info = GetActionConsumerInfoByControl(item);
            if (info != null)
            {
                if (info.Action.IsSeparator)
                {
                    // separators need to be visible at first and then cleaned up at the end of the operation.
                    item.SetVisible(true);
                }
                else if (container != null)
                {
                    // NOTE: The reason why we temporarily assume a control is visible is because we have an expectation that we will find a consumer that can use it.
                    // However, if we don't and the action is not a parent (a menu holder), we hide the action again (see below and at the bottom of this method).
                    // Another way to do this is to look at the consumer recursively to see if it has any of its actions visible. This could slow the speed down really quickly.
                    ManagedConsumer managed = info.GetActiveConsumer(this, chosenInterface);
                    if (managed != null)
                    {
                        reusedArgs.SetParameters(info.GetActionForConsumer(managed), container, chosenInterface, managed.Job, managed.View, managed.Controller, GetSelectedObjects(managed), GetSelectedColumnNames(managed));
                        container.Enabled = GetIsEnabled(managed, reusedArgs);
                        container.SetVisible(GetIsVisible(managed, reusedArgs));

                        // Make sure that if there is no priority (which means visible) then we must set the enabled flag to false - even if the action is enabled.
                        // The reason I didn't write:  container.Enabled = container.IsVisible && GetIsEnabled(managed, form); is because of the performance overhead of the &&.
                        if (!container.IsVisible())
                        {
                            container.Enabled = false;
                        }
                    }
                    else
                    {
                        container.Enabled = info.Action.IsParent;		// enable the parent if we can show it (we assume it is visible until we determine otherwise at the bottom)
                        container.SetVisible(info.Action.IsParent && info.IsVisibleByDefault);
                    }
                }
            }

            // Recurse through children.
            if (container != null)
            {
                foreach (ToolStripItem child in container.DropDownItems)
                {
                    RecurseUpdateMenuAvailability(child, reusedArgs, chosenInterface);
                }
            }
        }

        private void UpdateRibbonAvailability(BusinessObjectActionEventArgs reusedArgs)
        {
            foreach (BarItem control in mForm.Ribbon.Items)
            {
                UpdateRibbonAvailability(control, reusedArgs, InterfaceFlags.Menu);
            }

            if (mForm.Ribbon.ApplicationButtonDropDownControl != null)
            {
                foreach (BackstageViewItem item in ((BackstageViewControl)mForm.Ribbon.ApplicationButtonDropDownControl).Items.OfType<BackstageViewItem>())
                {
                    UpdateRibbonAvailability(item, reusedArgs, InterfaceFlags.Menu);
                    IBackstageViewContentContainer container = (item as BackstageViewTabItem)?.ContentControl?.Controls.OfType<IBackstageViewContentContainer>().FirstOrDefault();
                    if (container != null)
                    {
                        // Retrieve the button list
                        foreach (Control button in container.GetButtons())
                        {
                            UpdateRibbonAvailability(button, reusedArgs, InterfaceFlags.Menu);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works out visible and enabled for one ribbon, backstage or panel control, then applies
        /// them according to the control's concrete type. Controls with no action stay visible and
        /// keep their Enabled state; only the page-type rule can hide them.
        /// </summary>
        private void UpdateRibbonAvailability(Component control, BusinessObjectActionEventArgs reusedArgs, InterfaceFlags chosenInterface)
        {
            bool controlIsVisible;         // control visibility
            bool? controlIsEnabled = null;  // control enabled
            if (IsHiddenDueToPageType(control))
            {
                controlIsVisible = false;
            }
            else
            {
                // Cache control information and determine if there is anything to do.
                ActionConsumerInfo info = GetActionConsumerInfoByControl(control);
                if (info == null)
                {
                    controlIsVisible = true;
                }
                else
                {
                    // NOTE: The reason why we temporarily assume a control is visible is because we have an expectation that we will find a consumer that can use it.
                    // However, if we don't and the action is not a parent (a menu holder), we hide the action again (see below and at the bottom of this method).
                    // Another way to do this is to look at the consumer recursively to see if it has any of its actions visible. This could slow the speed down really quickly.
                    ManagedConsumer managed = info.GetActiveConsumer(this, chosenInterface);
                    if (managed != null)
                    {
                        reusedArgs.SetParameters(info.GetActionForConsumer(managed), control, chosenInterface, managed.Job, managed.View, managed.Controller, GetSelectedObjects(managed), GetSelectedColumnNames(managed));
                        controlIsVisible = GetIsVisible(managed, reusedArgs);
                        controlIsEnabled = controlIsVisible && GetIsEnabled(managed, reusedArgs);
                    }
                    else
                    {
                        controlIsEnabled = info.Action.IsParent;        // enable the parent if we can show it (we assume it is visible until we determine otherwise at the bottom)
                        controlIsVisible = info.Action.IsParent && info.IsVisibleByDefault;
                    }
                }
            }

            // Static labels keep their enabled state when hidden. Every other hidden control is
            // disabled so it cannot be triggered.
            if (!controlIsVisible && !(control is BarStaticItem))
            {
                controlIsEnabled = false;
            }

            if (control is BarItem bar)
            {
                if (controlIsEnabled.HasValue)
                {
                    bar.Enabled = controlIsEnabled.Value;
                }
                // OnlyInCustomizing hides the item but keeps it available in the ribbon
                // customization UI.
                bar.Visibility = controlIsVisible ? BarItemVisibility.Always : BarItemVisibility.OnlyInCustomizing;
            }
            else if (control is BackstageViewItem bvItem)
            {
                if (controlIsEnabled.HasValue)
                {
                    bvItem.Enabled = controlIsEnabled.Value;
                }
                bvItem.Visible = controlIsVisible;
            }
            else if (control is Control cControl)
            {
                if (controlIsEnabled.HasValue)
                {
                    cControl.Enabled = controlIsEnabled.Value;
                }
                cControl.Visible = controlIsVisible;
            }
        }

        /// <summary>
        /// This must run after UpdateRibbonAvailability. A drop-down button is shown only if at
        /// least one of its links is visible, and enabled only if a visible link is enabled.
        /// </summary>
        private void CleanRibbon()
        {
            // We need to hide button groups that do not have any actions visible. We will do that after the actions loop.
            foreach (BarButtonItem button in mForm.Ribbon.Items.OfType<BarButtonItem>()
                .Where(b => b.DropDownControl is BarLinksHolder))
            {
                BarLinksHolder holder = (BarLinksHolder)button.DropDownControl;
                button.Visibility = holder.ItemLinks.Any(l => l.Item.Visibility == BarItemVisibility.Always) ? BarItemVisibility.Always : BarItemVisibility.OnlyInCustomizing;
                button.Enabled = holder.ItemLinks.Any(l => l.Item.Visibility == BarItemVisibility.Always && l.Enabled);
            }
        }

        /// <summary>
        /// Synchronize Job-scoped Settings Page with Jobs
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        private bool IsHiddenDueToPageType(Component control)
        {
            bool isHiddenDueToPageType = false;
            mRibbonLayoutInfosByControl.TryGetValue(control, out RibbonActionInfo layoutInfo);
            bool isLibraryPageType = layoutInfo?.PageType == RibbonPageType.Library;
            bool isJobPageType = layoutInfo?.PageType == RibbonPageType.Job;

            // Triage 1: Applies to Job-scoped Settings only. If the page type is neither LibraryPage nor JobPage, it is not hidden due to page type.
            if (isLibraryPageType || isJobPageType)
            {
                isHiddenDueToPageType = true;

                // Get open Job:
                // Triage "if possible" 2: If we cannot retrieve the current open job from mForm (case: Main Panel), try to get it from the Active Form (case: FM)
                Job formJob = (mForm as IManagedMainDialog)?.FormJob;
                if (formJob == null)
                {
                    Form managedForm = mForm.ActiveMdiChild;
                    if (managedForm != null)
                    {
                        formJob = DialogManager.Instance.GetFormUIJob(managedForm);
                    }
                }

                // Triage 3: if the job we've retrieved is Bid Master, or can't be retrieved from the Form control, we use form Ribbon control to retrieve the current job. This is neccessary because many forms are reused for Library Jobs and regular, e.g. Production Closeout.
                // Note that the form Ribbon's job is only updated once user triggers a refresh, e.g. on-filter.
                if (formJob == null || formJob.IsBidMaster)
                {
                    // This assumes that any form with typed ribbon pages implements IMainDialog.
                    // Otherwise the cast throws, and the exception is caught and shown once by
                    // UpdateActionAvailability.
                    formJob = ((IMainDialog)mForm).CheckCurrentOpenJob();
                }

                // Final: Assign visibility based on the type of job
                if(formJob != null && !formJob.IsBidMaster)
                {
                    isHiddenDueToPageType = !((formJob.IsLibraryJob && isLibraryPageType) || (!formJob.IsLibraryJob && isJobPageType));
                }
            }
            
            return isHiddenDueToPageType;
        }

        private void UpdateToolBarButtonAvailability(ToolStripItem button, BusinessObjectActionEventArgs reusedArgs)
        {
            // Cache control information and determine if there is anything to do.
            ActionConsumerInfo info = GetActionConsumerInfoByControl(button);

            // determine if we can cast this, and if we can set the command and text
            if (info != null && !info.Action.IsSeparator)
            {
                // NOTE: The reason why we temporarily assume a control IS VISIBLE is because we have an expectation that we will find a consumer that can use it.
                // However, if we don't and the action is not a parent (a menu holder), we hide the action again (see below and at the bottom of this method).
                // Another way to do this is to look at the consumer recursively to see if it has any of its actions visible. This could slow the speed down really quickly.
                ManagedConsumer managed = info.GetActiveConsumer(this, InterfaceFlags.Toolbar);
                if (managed != null)
                {
                    reusedArgs.SetParameters(info.GetActionForConsumer(managed), button, InterfaceFlags.Toolbar, managed.Job, managed.View, managed.Controller, GetSelectedObjects(managed), GetSelectedColumnNames(managed));
                    button.Enabled = GetIsEnabled(managed, reusedArgs);
                    button.SetVisible(GetIsVisible(managed, reusedArgs));
                }
                else
                {
                    button.Enabled = info.Action.IsParent;			// enable the parent if we can show it (we assume it is visible until we determine otherwise at the bottom)
                    button.SetVisible(info.Action.IsParent && info.IsVisibleByDefault);
                }
            }
        }

        /// <summary>
        /// An exception from the action or a handler is logged and counts as not visible.
        /// </summary>
        private bool GetIsVisible(ManagedConsumer managed, BusinessObjectActionEventArgs e)
        {
            bool isVisible = false;
            try
            {
                isVisible = e.Action.GetIsVisible(managed.Consumer, e);

                // A new way of handling overriding behavior - here it is probably not neccessary since we don't expect any instance when we need
                // to add additional logic, but so that it is handled normally as other behaviors (IsEnabled, for example).
                // Consumers have the option of overriding these.
                if (IsActionVisible != null)
                {
                    IsActionVisible(e, ref isVisible);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Level.Production, ex);
            }
            return isVisible;
        }

        /// <summary>
        /// An exception is logged and counts as disabled. The table name is passed only for factory
        /// consumers.
        /// </summary>
        private bool GetIsEnabled(ManagedConsumer managed, BusinessObjectActionEventArgs e)
        {
            bool isEnabled = false;
            try
            {
                // fix the reusedArgs parameter.
                string tableName = null;
                if (managed.Consumer is BusinessObjectFactoryActionConsumer)
                {
                    tableName = ((BusinessObjectFactoryActionConsumer)managed.Consumer).Factory.TableName;
                }

                // fix the getTargetType parameter
                Type targetType = managed.Consumer.GetDestinationDialogType(e.Action, e.SelectedObjects, e.SelectedColumnNames);
                isEnabled = e.Action.GetIsEnabled(managed.Consumer, tableName, targetType, e);

                // A new way of handling overriding behavior.
                // Consumers have the option of overriding these.
                if (IsActionEnabled != null)
                {
                    IsActionEnabled(e, ref isEnabled);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Level.Production, ex);
            }
            return isEnabled;
        }

        private bool CleanMenus(ToolStripItemCollection menus)
        {
            Utility.HideExtraSeparators(menus);
            return RecurseCleanMenus(menus);
        }

        /// <summary>
        /// Returns true when at least one visible item remains. A top-level item (OwnerItem null)
        /// whose drop-down holds no visible item is hidden. Mnemonics are deduplicated within each
        /// level only, because each level is a separate list.
        /// </summary>
        private bool RecurseCleanMenus(ToolStripItemCollection menus)
        {
            bool hasVisibleItem = false;
            ArrayList mnemonicsInUse = new ArrayList();
            foreach (ToolStripItem item in menus)
            {
                ToolStripMenuItem command = item as ToolStripMenuItem;
                if (command != null && command.IsVisible())
                {
                    if (command.DropDownItems.Count > 0 && !RecurseCleanMenus(command.DropDownItems) && command.OwnerItem == null)
                    {
                        command.SetVisible(false);
                    }
                    else
                    {
                        // if we made it here, something is visible and we can leave
                        hasVisibleItem = true;

                        // clean up the mnemonics
                        CleanMnemonics(menus, command, mnemonicsInUse);
                    }
                }
            }

            return hasVisibleItem;
        }

        /// <summary>
        /// Keeps an item's existing mnemonic when it is unique within the level. Otherwise the
        /// '&amp;' is removed and a free character is chosen. Example: if "&amp;Save" and
        /// "&amp;Search" share a level, the second becomes "S&amp;earch".
        /// </summary>
        private void CleanMnemonics(ToolStripItemCollection menus, ToolStripMenuItem command, ArrayList mnemonics)
        {
            int position;
            char mnemonic = FindMnemonic(command.Text, out position);

            if (position > -1 && !mnemonics.Contains(mnemonic))
            {
                mnemonics.Add(mnemonic);
            }
            else
            {
                // Get the new text without the mnemonic so that DetermineMnemonic can work on it.
                string caption = command.Text;
                if (position > -1)
                {
                    caption = caption.Remove(position, 1);
                }

                // Set the mnemonic and new text.
                position = DetermineMnemonic(command, caption, mnemonics);
                if (position > -1)
                {
                    mnemonics.Add(char.ToUpper(caption[position]));
                    caption = caption.Insert(position, "&");
                }
                command.Text = caption;
            }
        }

        /// <summary>
        /// Returns the upper-cased character after the first usable '&amp;', or '|' with position
        /// -1 when there is none. "&amp;&amp;" (a literal ampersand), "&amp; " and a trailing
        /// '&amp;' are skipped.
        /// </summary>
        private char FindMnemonic(string commandText, out int position)
        {
            char mnemonic = '|';
            position = -1;
            if (commandText != null)
            {
                position = 0;
                while (position > -1 && mnemonic == '|')
                {
                    position = commandText.IndexOf('&', position);
                    if (position == commandText.Length - 1)
                    {
                        position = -1;
                    }
                    else if (position > -1)
                    {
                        mnemonic = char.ToUpper(commandText[position + 1]);
                        if (mnemonic == '&' || mnemonic == ' ')
                        {
                            position++;		// increment position to skip this character
                            mnemonic = '|';	// get the next character
                        }
                    }
                }
            }
            return mnemonic;
        }

        /// <summary>
        /// Items with a shortcut key get no new mnemonic. The first pass looks only at characters
        /// that are already upper case. A second pass then also accepts lower-case ones, so capital
        /// letters in words are preferred.
        /// </summary>
        private int DetermineMnemonic(object control, string cleanText, ArrayList mnemonicsInUse)
        {
            int mnemonicPosition = -1;
            if (cleanText != null)
            {
                // we need to make sure that it wasn't set as a shortcut key
                ActionConsumerInfo info = GetActionConsumerInfoByControl(control);
                // Returns -1 when the item has a shortcut key or no free letter or digit is found,
                // and the caller then leaves the caption without '&'.
                if (info == null || info.Action.ShortcutKey == System.Windows.Forms.Keys.None)
                {
                    // the reason we loop twice is because we prefer a character that looks like this: MFA
                    // instead of MFA. otherwise, we'll default.
                    bool hadDefault = false;
                    for (int i = 0; mnemonicPosition == -1 && i < cleanText.Length; i++)
                    {
                        char c = cleanText[i];
                        char uc = char.ToUpper(c);
                        bool lastChar = (i == cleanText.Length - 1);

                        if ((hadDefault && c != uc) || (c == uc))
                        {
                            // we only want unique mnemonics, space is not a mnemonic (space adds blank string to our mnemonics, be careful).

                            if (char.IsLetterOrDigit(uc) && !mnemonicsInUse.Contains(uc))
                            {
                                // we don't want mnemonics on the last character in the string.
                                if (lastChar || cleanText[i + 1] != '&')
                                {
                                    mnemonicPosition = i;
                                }
                            }
                        }

                        if (lastChar && !hadDefault)
                        {
                            hadDefault = true;
                            i = 0;
                        }
                    }
                }

            }
            return mnemonicPosition;
        }

        /// <summary>Creates the interface for menus and the toolbar for the form.</summary>
        public void CreateInterface()
        {
            // Build order matters. Menus, toolbar and context menus create the ActionConsumerInfo
            // entries, which BuildRibbon then looks up by action identifier, so the ribbon only
            // gets buttons for actions that already exist.
            if (mForm != null)
            {
                // Creates the actions defined by the consumers.
                foreach (ManagedConsumer managed in mManagedConsumers)
                {
                    foreach (var action in ActionRepository.Instance.GetActions(managed.Consumer))
                    {
                        BuildMenu(managed, action);
                        BuildToolBar(managed, action);
                        BuildContextMenu(managed, action);
                        // Actions with no UI surface still need an entry so the ribbon and the
                        // lookups by identifier can find them.
                        if (!action.IsMenu && !action.IsToolBar && !action.IsContextMenu)
                        {
                            // these are actions that haved values in the FullIdentifier property, but are not really controls that generate events.
                            GetOrCreateActionConsumerInfo(managed, action);
                        }
                    }
                }
                // Build the ribbon
                BuildRibbon();
                // Perform the Menu updates.
                mForm.PostInitMenu();
                UpdateActionAvailability();
            }
        }

        private ActionConsumerInfo GetActionConsumerInfoForRibbon(string actionId)
        {
            // Retrieve the existing action or return null if action ID is null or empty.
            ActionConsumerInfo info = null;
            if (actionId != null)
            {
                mActionConsumerInfosByActionID.TryGetValue(actionId, out info);
            }

            return info;
        }

        /// <summary>
        /// The first consumer to supply an action owns its info. Only the first info per short
        /// Identifier is registered for ribbon lookup, so a later action with the same Identifier
        /// but a different FullIdentifier is never reached from the ribbon.
        /// </summary>
        ActionConsumerInfo GetOrCreateActionConsumerInfo(ManagedConsumer managed, Action action)
        {
            ActionConsumerInfo info;
            if (!mActionConsumerInfosByAction.TryGetValue(action, out info))
            {
                if (managed == null)
                {
                    // A new info always needs a first consumer. Callers pass null only where the
                    // info is expected to already exist.
                    throw new Exception("GetOrCreateActionConsumerInfo managed = null and new info");
                }
                info = new ActionConsumerInfo(managed, action);
                mActionConsumerInfosByAction.Add(action, info);
                if (!mActionConsumerInfosByActionID.ContainsKey(action.Identifier))
                {
                    mActionConsumerInfosByActionID.Add(action.Identifier, info);
                }
            }
            return info;
        }

        ActionConsumerInfo GetActionConsumerInfoByControl(object control)
        {
            ActionConsumerInfo info;
            mActionConsumerInfosByControl.TryGetValue(control, out info);
            return info;
        }

        /// <summary>
        /// Builds the menu item for an action, or adds another consumer to an existing item with
        /// the same FullIdentifier. Parent items are built recursively, so any action can be the
        /// first one seen in a branch. When the form shows no menus, nothing is created.
        /// </summary>
        private ToolStripItem BuildMenu(ManagedConsumer managed, Action action)
        {
            ToolStripItem command = null;
            if (action.IsMenu)
            {
                // Check that header is not already built
                command = GetActionControlInfo(action.FullIdentifier, true).MenuCommand;
                // Only grid consumers are added as extra consumers, so non-grid consumers share
                // the item through its first consumer.
                if (command != null && managed.View != null)
                {
                    GetActionConsumerInfoByControl(command).AddConsumer(managed, action);
                }

                // Create header if needed
                if (command == null && mForm.ShowMenus)
                {
                    // make sure we are initialized.
                    if (mForm.MenuControlEx.Items.Count == 0)
                    {
                        mForm.MenuControlEx.AllowMerge = false;
                        mForm.MenuControlEx.Dock = System.Windows.Forms.DockStyle.Top;
                        mForm.MenuControlEx.Visible = true;
                        mForm.MainMenuStrip = mForm.MenuControlEx;
                    }

                    if (action.IsSeparator)
                    {
                        command = new System.Windows.Forms.ToolStripSeparator();
                    }
                    else
                    {
                        command = new ToolStripMenuItem();
                        command.Height = ImageUtility.IconSize.Height;
                        command.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        command.Text = action.Caption;
                        command.AccessibleName = action.CleanCaption;
                        int imageIndex = GetImageIndex(action);
                        if (imageIndex > -1)
                        {
                            command.Image = mImageList.Images[imageIndex];
                        }
                        ((ToolStripMenuItem)command).ShortcutKeys = action.ShortcutKey;
                    }

                    // set the link to this action
                    ActionConsumerInfo actionConsumerInfo = GetOrCreateActionConsumerInfo(managed, action);
                    mActionConsumerInfosByControl.Add(command, actionConsumerInfo);

                    // insert the action(s)
                    Action parentAction = ActionRepository.Instance.GetAction(managed.Consumer, action.ParentIdentifier);
                    ToolStripMenuItem menuCommand = null;
                    GetActionControlInfo(action.FullIdentifier, true).MenuCommand = command;
                    GetActionControlInfo(action.Identifier, false).MenuCommand = command;
                    if (parentAction != null && !parentAction.IsSeparator)
                    {
                        menuCommand = (ToolStripMenuItem)BuildMenu(managed, parentAction);
                    }

                    ToolStripItemCollection children = null;
                    if (menuCommand != null)
                    {
                        children = menuCommand.DropDownItems;
                    }
                    else
                    {
                        children = mForm.MenuControlEx.Items;
                    }

                    // MenuIndex takes priority when it fits within the current count. Otherwise
                    // the item goes before the first sibling with a lower MenuPriority, or at the
                    // end when the priority is None.
                    if (action.MenuIndex > -1 && children.Count >= action.MenuIndex)
                    {
                        children.Insert(action.MenuIndex, command);
                    }
                    else if (action.MenuPriority == InterfacePriority.None)
                    {
                        children.Add(command);
                    }
                    else
                    {
                        int position;
                        for (position = 0; position < children.Count; position++)
                        {
                            // We don't need to check !(children[i] is Seperator) since seperators always have an empty interfacePriority.
                            ToolStripMenuItem child = children[position] as ToolStripMenuItem;
                            if (child != null)
                            {
                                ActionConsumerInfo info = GetActionConsumerInfoByControl(child);
                                if (info != null && (int)info.Action.MenuPriority < (int)action.MenuPriority)
                                {
                                    break;
                                }
                            }
                        }
                        children.Insert(position, command);
                    }

                    // Parent items only open their drop-down, so they get no click handler.
                    if (!action.IsParent)
                    {
                        command.Click += new EventHandler(mMenuItemClickHandler);
                    }
                }
            }
            return command;
        }

        /// <summary>
        /// Returns the checked status dependent on the type of the UI component (control).
        /// If the control is not one of the current acceptable types, false is returned.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static bool GetCheckedStatus(object control)
        {
            if (control is BarCheckItem barCheckItem)
            {
                return barCheckItem.Checked;
            }
            if (control is BarToggleSwitchItem switchItem)
            {
                return switchItem.Checked;
            }
            if (control is BarButtonItem buttonItem && buttonItem.ButtonStyle == BarButtonStyle.Check)
            {
                return buttonItem.Down;
            }
            if (control is ToolStripMenuItem stripMenuItem)
            {
                return stripMenuItem.Checked;
            }
            if (control is ToolStripButton stripButton)
            {
                return stripButton.Checked;
            }
            return false;
        }

        /// <summary>Sets the check mark of a menu command.</summary>
        /// <param name="actionID">The ID to search for.</param>
        /// <param name="isChecked">True to set the checked status of the menu command and toolbar button.</param>
        public void SetCheckStatus(string actionID, bool isChecked)
        {
            ActionControlInfo info = GetActionControlInfo(actionID, false);
            if (info.MenuCommand != null)
            {
                ((ToolStripMenuItem)info.MenuCommand).Checked = isChecked;
            }
            if (info.ToolBarButton != null)
            {
                ((ToolStripButton)info.ToolBarButton).Checked = isChecked;
            }
            foreach (BarItem button in info.RibbonButtons)
            {
                SetCheckStatus(button, isChecked);
            }
        }

        public static void SetCheckStatus(BarItem barItem, bool isChecked)
        {
            // Pressing a button turns it into a check-style button. Unchecking does not change its
            // style back.
            if (barItem is BarButtonItem)
            {
                if (isChecked)
                {
                    ((BarButtonItem)barItem).ButtonStyle = BarButtonStyle.Check;
                }
                ((BarButtonItem)barItem).Down = isChecked;
            }
            else if (barItem is BarCheckItem)
            {
                ((BarCheckItem)barItem).Checked = isChecked;
            }
            else if (barItem is BarToggleSwitchItem)
            {
                ((BarToggleSwitchItem)barItem).Checked = isChecked;
            }
        }

        #region Ribbon Methods
        private void BuildRibbon()
        {
            if (!mForm.ShowMenus)
            {
                return;
            }
            mForm.Ribbon.BeginInit();
            try
            {
                // Check RibbonUtil for a cached layout for this form and create the Ribbon menu items
                if (RibbonUtil.RibbonLayoutInfosByType.TryGetValue(mForm.GetType(), out List<RibbonLayoutInfo> layoutInfos))
                {
                    // The main form's File entries go to the backstage view and must be built
                    // first, because other ribbon entries may use them as parents.
                    if (mForm is frmMainForm)
                    {
                        // The File menu is separated into two containers.
                        AddFileMenuFromLayout(layoutInfos.OfType<RibbonActionInfo>().Where(i => i.PageType == RibbonPageType.File).ToList());

                        // Add the remaining controls (we need to do this after we fill in the File menu since actions will need to exist
                        // before they can be established as parent actions.
                        AddRibbonFromLayout(layoutInfos.OfType<RibbonActionInfo>().Where(i => i.PageType != RibbonPageType.File).ToList());
                    }
                    else
                    {
                        AddRibbonFromLayout(layoutInfos.OfType<RibbonActionInfo>().ToList());
                    }
                }
            }
            finally
            {
                mForm.Ribbon.EndInit();
                mForm.RibbonEx.InitSettings(mForm.GetType().Name);
            }
        }

        /// <summary>
        /// Each top-level File entry becomes a tab when other entries name it as their parent, or
        /// when it is "FileStart". Any other top-level entry becomes a plain button. Child entries
        /// become buttons in their parent tab's content panel, and children of "FileNew" are also
        /// copied onto the start page, apart from the listed IDs. A separator is added whenever the
        /// group changes.
        /// </summary>
        private void AddFileMenuFromLayout(List<RibbonActionInfo> infos)
        {
            BackstageViewControl bsvControl = (BackstageViewControl)mForm.Ribbon.ApplicationButtonDropDownControl;
            string currentGroupID = null;
            StartControl startControl = new StartControl();
            foreach (RibbonActionInfo info in infos)
            {
                // Check if the button has already been created (e.g., as a parent button above). In that case skip this info.
                if (mForm.Ribbon.Items[info.ID] != null)
                {
                    continue;
                }

                // Create the button that drops down a menu item
                string caption = info.Caption ?? GetRibbonCaption(info.ID);
                if (info.ParentItemInfo == null)
                {
                    if (currentGroupID != null)
                    {
                        if (currentGroupID != info.GroupInfo.ID)
                        {
                            bsvControl.Items.Add(new BackstageViewItemSeparator());
                        }
                    }
                    currentGroupID = info.GroupInfo.ID;
                    if (infos.Any(i => i.ParentItemInfo == info) || info.ID == "FileStart")
                    {
                        BackstageViewTabItem tabItem = new BackstageViewTabItem();
                        tabItem.Name = info.ID;
                        tabItem.Caption = caption;
                        tabItem.ContentControl = new BackstageViewClientControl();
                        bsvControl.Items.Add(tabItem);
                        Control contentControl;
                        if (info.ID == "FileStart")
                        {
                            contentControl = startControl;
                        }
                        else
                        {
                            string panelTitle = DefaultRibbonCaptions.ResourceManager.GetString(mForm.GetType().Name + "_" + info.ID + "_PanelTitle") ?? tabItem.Caption;
                            contentControl = new BackstageViewContentPanel { Title = panelTitle };
                        }
                        contentControl.Dock = DockStyle.Fill;
                        contentControl.Padding = new Padding(20);
                        tabItem.ContentControl.Controls.Add(contentControl);
                        if (info.ID == "FileStart")
                        {
                            tabItem.Selected = true;
                        }
                    }
                    else
                    {
                        BackstageViewButtonItem button = new BackstageViewButtonItem();
                        button.Caption = caption;
                        button.Name = info.ID;
                        button.ItemPressed += HandleBackstageViewItemPressed;
                        bsvControl.Items.Add(button);

                        // Get the actionInfo and build the new control info
                        ActionConsumerInfo actionInfo = GetActionConsumerInfoForRibbon(info.ActionID);
                        AddRibbonControlInfo(button, actionInfo, info);
                    }
                }
                else
                {
                    // A child whose parent tab was never created is skipped.
                    BackstageViewTabItem tab = bsvControl.Items.OfType<BackstageViewTabItem>().Where(t => t.Name == info.ParentItemInfo.ID).FirstOrDefault();
                    if (ReferenceEquals(tab, null))
                    {
                        continue;
                    }

                    // Get the actionInfo and build the new control info
                    ActionConsumerInfo actionInfo = GetActionConsumerInfoForRibbon(info.ActionID);
                    string imageName = info.ImageName ?? actionInfo?.Action.ImageName;
                    if (tab.ContentControl.Controls[0] is BackstageViewContentPanel BVpanel)
                    {
                        SvgImage ribbonIcon = GetRibbonIcon(imageName);
                        Control button = BVpanel.AddNewItem(info.ID, caption, ribbonIcon);
                        button.Click += HandleButtonItemClick;
                        AddRibbonControlInfo(button, actionInfo, info);
                        if (tab.Name == "FileNew")
                        {
                            switch (info.ID)
                            {
                                case "FileNewCopyArchived":
                                case "FileNewJobFromSnapshot":
                                case "FileNewDrarotroJob":
                                case "CustomImportUSCostJob":
                                    {
                                        break;
                                    }

                                default:
                                    {
                                        Control startButton = startControl.AddNewItem("Start_" + info.ID, caption, ribbonIcon);
                                        startButton.Click += HandleButtonItemClick;
                                        AddRibbonControlInfo(startButton, actionInfo, info);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A control may have layout info without an action. In that case it is only subject to
        /// page-type hiding and is never dispatched.
        /// </summary>
        private void AddRibbonControlInfo(object control, ActionConsumerInfo consumerInfo, RibbonActionInfo ribbonInfo)
        {
            if (consumerInfo != null)
            {
                // the action consumer info may be null, but we can still add the layout info.
                mActionConsumerInfosByControl.Add(control, consumerInfo);
            }
            if (ribbonInfo != null)
            {
                mRibbonLayoutInfosByControl[control] = ribbonInfo;
            }
        }

        public void ShowBackstageView()
        {
            mForm.Ribbon.ShowApplicationButtonContentControl();
        }

        public void HideBackstageView()
        {
            mForm.Ribbon.HideApplicationButtonContentControl();
        }

        /// <summary>
        /// Rebuilds the recent-jobs list on the start page: one item per job number, followed by a
        /// "more jobs" item named with the bare prefix. It does nothing when there is no start tab.
        /// </summary>
        public void UpdateRibbonMRUList(string[] recentJobs)
        {
            StartControl startControl = ((BackstageViewControl)mForm.Ribbon.ApplicationButtonDropDownControl).Items.OfType<BackstageViewTabItem>().FirstOrDefault(i => i.Name == "FileStart")?.ContentControl.Controls[0] as StartControl;
            if (!ReferenceEquals(startControl, null))
            {
                SvgImage jobIcon = GetRibbonIcon("FileOpen.svg");
                startControl.ClearMRUItems();
                foreach (string jobNumber in recentJobs)
                {
                    // Get the job title if possible 
                    string caption = null;
                    Job job = JobFactory.GetFactory().GetJob(jobNumber);
                    if (job == null || string.IsNullOrEmpty(job.Description))
                    {
                        caption = jobNumber;
                    }
                    else
                    {
                        // When the job has a description, it is shown on a second line under the
                        // job number.
                        caption = jobNumber + "\r\n" + job.Description;
                    }

                    // Create the MRU item
                    Control jobButton = startControl.AddMRUItem(MRUPrefix + jobNumber, caption, jobIcon);
                    jobButton.Click += HandleRecentJobClick;
                }
                Control moreJobsButton = startControl.AddMRUItem(MRUPrefix, UIContent.StartDialogLabelMoreJobs, null);
                moreJobsButton.Click += HandleRecentJobClick;
            }
        }

        private void HandleRecentJobClick(object sender, EventArgs e)
        {
            HideBackstageView();
            string name = ((Control)sender).Name;
            if (name == MRUPrefix)
            {
                // Show Open Dialog
                DoAction("OpenJob", InterfaceFlags.Menu);
            }
            else if (name.StartsWith(MRUPrefix))
            {
                // Open recent job
                string jobNumber = name.Substring(4);
                ((IManagedMainDialog)mForm).OpenRecentJob(jobNumber);
            }
        }

        /// <summary>
        /// Entries that reference an action ID with no existing info are skipped. Entries without
        /// any action ID still build layout-only controls. Items already on the ribbon are skipped,
        /// which makes repeated IDs harmless. Parents must appear before their children in the
        /// list, because the parent is fetched from Ribbon.Items and cast to BarButtonItem.
        /// </summary>
        private void AddRibbonFromLayout(List<RibbonActionInfo> infos)
        {
            foreach (RibbonActionInfo info in infos)
            {
                // Get the actionInfo and build the new control info
                var actionInfo = string.IsNullOrEmpty(info.ActionID) ? null : GetActionConsumerInfoForRibbon(info.ActionID);

                // Ensure that we create Ribbon Controls only if we are creating controls for the entire interface OR we have an action (command)
                if (actionInfo == null && !string.IsNullOrEmpty(info.ActionID))
                {
                    continue;
                }
                // Get the other properties for the button
                IconSize iconSize = info.IconSize;
                string imageName = info.ImageName ?? actionInfo?.Action.ImageName;
                string caption = info.Caption ?? GetRibbonCaption(info.ID);

                // Check if the button has already been created (e.g., as a parent button above). In that case skip this info.
                if (mForm.Ribbon.Items[info.ID] != null)
                {
                    continue;
                }

                // Create the button that drops down a menu item
                BarLinksHolder linksHolder;
                BarItem control;
                if (info.PageType == RibbonPageType.QuickAccess)
                {
                    linksHolder = mForm.Ribbon.QuickToolbarItemLinks;
                }
                else if (info.PageType == RibbonPageType.PageHeader)
                {
                    linksHolder = mForm.Ribbon.PageHeaderItemLinks;
                }
                else
                {
                    // Ribbon pages on secondary forms are put under a shared category, while the
                    // main form uses the top-level pages.
                    RibbonPage page = GetRibbonPage(info.GroupInfo.PageInfo.ID, info.GroupInfo.PageInfo.Caption, !(mForm is frmMainForm));
                    RibbonPageGroup group = GetRibbonGroup(page, info.GroupInfo.ID, info.GroupInfo.NumberOfRows, info.GroupInfo.Caption);
                    if (info.ParentItemInfo == null)
                    {
                        linksHolder = group.ItemLinks;
                    }
                    else
                    {
                        // GetRibbonGroup adds the buttons in the order that they show up.
                        // However, subsequent links that drop down will need to be added through the parent links at the correct time
                        // Hence the need for the logic below:

                        BarButtonItem parentControl = (BarButtonItem)mForm.Ribbon.Items[info.ParentItemInfo.ID];
                        // The first child turns the parent into a drop-down with a popup menu.
                        // Later children reuse that menu.
                        if (parentControl.DropDownControl == null)
                        {
                            parentControl.ButtonStyle = BarButtonStyle.DropDown;
                            ActionConsumerInfo parentActionInfo = GetActionConsumerInfoByControl(parentControl);
                            // A parent that runs its own command keeps a split button. Parents
                            // without a command open the menu on click.
                            if (parentActionInfo == null || parentActionInfo.Action == null || parentActionInfo.Action.IsParent)
                            {
                                parentControl.ActAsDropDown = true;
                            }
                            parentControl.PaintStyle = BarItemPaintStyle.CaptionGlyph;
                            PopupMenu parentMenu = new PopupMenu();
                            parentMenu.Ribbon = mForm.Ribbon;
                            parentControl.DropDownControl = parentMenu;
                            linksHolder = parentMenu;
                        }
                        else
                        {
                            linksHolder = (BarLinksHolder)parentControl.DropDownControl;
                        }
                    }
                }

                // Create the Ribbon Control along the lines of the LayoutInfo  control type; implement actions for the ribbon control
                if (info.ControlOption == ControlType.CheckBox)
                {
                    control = AddRibbonCheckBox(linksHolder, info.ID, iconSize, caption);
                }
                else if (info.ControlOption == ControlType.ToggleSwitch)
                {
                    control = AddRibbonToggleSwitch(linksHolder, info.ID, info.IconSize, caption);
                }
                else if (info.ControlOption == ControlType.Label)
                {
                    control = AddRibbonLabel(linksHolder, info.ID, caption, info.IsVisibleByDefault);
                }
                else if (info.ControlOption == ControlType.Editor)
                {
                    control = AddRibbonEditor(linksHolder, info.ID, info.IsVisibleByDefault);
                }
                else
                {
                    control = AddRibbonButton(linksHolder, info.ID, imageName, iconSize, caption, info.IsVisibleByDefault);
                }

                if (info.ControlOption == ControlType.ButtonList)
                {
                    ((BarLinkContainerItem)GetButtonGroup(info.GroupInfo.ID, info.GroupInfo.Caption)).AddItem(control);
                }

                if (info.BeginGroup)
                {
                    control.Links[0].BeginGroup = true;
                }

                // Build and add the new control info
                AddRibbonControlInfo(control, actionInfo, info);

                // Finally assign click event and add additional data to ActionControlInfo
                if (actionInfo != null)
                {
                    control.ItemClick += HandleBarItemClick;
                    GetActionControlInfo(actionInfo.Action.FullIdentifier, true).RibbonButtons.Add(control);
                    GetActionControlInfo(actionInfo.Action.Identifier, false).RibbonButtons.Add(control);
                }

                // Add a item to the QuickAccessToolbar
                if (info.PageType == RibbonPageType.QuickAccess)
                {
                    mForm.RibbonEx.AddQuickAccessPredefinedItem(info.ID);
                }
            }
        }

        /// <summary>
        /// Creates the page if it does not exist. The Orange category is created at most once per
        /// ribbon and then reused.
        /// </summary>
        private RibbonPage GetRibbonPage(string pageID, string caption, bool addCategory)
        {
            RibbonPageCategory category = null;
            if (addCategory)
            {
                category = mForm.Ribbon.PageCategories.Count == 0 ? null : mForm.Ribbon.PageCategories[0];

                if (ReferenceEquals(category, null))
                {
                    category = new RibbonPageCategory();
                    category.Name = RibbonUtil.ActionCategoryName;
                    category.Text = " ";
                    category.Color = Color.Orange;
                    mForm.Ribbon.PageCategories.Add(category);
                }
            }

            RibbonPageCollection pages = ReferenceEquals(category, null) ? mForm.Ribbon.Pages : category.Pages;
            RibbonPage page = pages.GetPageByName(pageID);
            if (ReferenceEquals(page, null))
            {
                page = new RibbonPage { Name = pageID, Text = caption ?? GetRibbonCaption(pageID) };
                string keyTip = GetKeyTip(page.Text);
                if (!string.IsNullOrEmpty(keyTip))
                {
                    page.KeyTip = keyTip;
                }
                pages.Add(page);
            }
            return page;
        }

        private RibbonPageGroup GetRibbonGroup(RibbonPage page, string groupID, GroupLayoutOption numberOfRows, string caption)
        {
            RibbonPageGroup group = page.Groups.GetGroupByName(groupID);
            if (group == null)
            {
                group = new RibbonPageGroup();
                group.Name = groupID;
                group.Text = caption ?? GetRibbonCaption(groupID);
                group.ShowCaptionButton = false;
                group.ItemsLayout = numberOfRows;
                group.AllowTextClipping = false;
                group.AllowMinimize = false;
                group.ToolbarContentButtonLink.ImageOptions.SvgImage = GetRibbonIcon("WeNeedIcon.svg");
                page.Groups.Add(group);
            }
            return group;
        }

        private BarButtonGroup GetButtonGroup(string buttonGroupID, string caption)
        {
            BarButtonGroup buttonGroup = mForm.Ribbon.Items.OfType<BarButtonGroup>().FirstOrDefault(l => l.Name == buttonGroupID);
            if (buttonGroup == null)
            {
                buttonGroup = new BarButtonGroup();
            }
            return buttonGroup;
        }

        private BarButtonItem AddRibbonButton(BarLinksHolder group, string buttonID, string imageName, IconSize size, string caption, bool visibleByDefault)
        {
            BarButtonItem button = new BarButtonItem();
            button.Name = buttonID;
            button.Caption = caption;
            button.ImageOptions.SvgImage = GetRibbonIcon(imageName);
            button.RibbonStyle = GetItemStyle(size);
            group.ItemLinks.Add(button).Visible = visibleByDefault;
            return button;
        }

        private BarStaticItem AddRibbonLabel(BarLinksHolder group, string buttonID, string caption, bool visibleByDefault)
        {
            BarStaticItem staticItem = new BarStaticItem();
            staticItem.Name = buttonID;
            staticItem.Caption = caption;
            group.ItemLinks.Add(staticItem).Visible = visibleByDefault;
            return staticItem;
        }
        
        private BarEditItem AddRibbonEditor(BarLinksHolder group, string buttonID, bool visibleByDefault)
        {
            BarEditItem editItem = new BarEditItem();
            editItem.Name = buttonID;
            group.ItemLinks.Add(editItem).Visible = visibleByDefault;
            return editItem;
        }

        private BarCheckItem AddRibbonCheckBox(BarLinksHolder group, string buttonID, IconSize size, string caption)
        {
            BarCheckItem checkItem = new BarCheckItem();
            checkItem.Name = buttonID;
            checkItem.Caption = caption ?? GetRibbonCaption(buttonID);
            checkItem.CheckBoxVisibility = CheckBoxVisibility.BeforeText;
            checkItem.RibbonStyle = GetItemStyle(size);
            group.ItemLinks.Add(checkItem);
            return checkItem;
        }

        private BarToggleSwitchItem AddRibbonToggleSwitch(BarLinksHolder group, string buttonID, IconSize size, string caption)
        {
            BarToggleSwitchItem button = new BarToggleSwitchItem();
            button.Name = buttonID;
            button.Caption = caption ?? GetRibbonCaption(buttonID);
            button.RibbonStyle = GetItemStyle(size);
            group.ItemLinks.Add(button);
            return button;
        }

        /// <summary>
        /// Medium icons show no text. Small icons let the ribbon pick with or without text.
        /// </summary>
        private RibbonItemStyles GetItemStyle(IconSize size)
        {
            RibbonItemStyles style;
            if (size == IconSize.large)
            {
                style = RibbonItemStyles.Large;
            }
            else if (size == IconSize.medium)
            {
                style = RibbonItemStyles.SmallWithoutText;
            }
            else
            {
                style = RibbonItemStyles.SmallWithText | RibbonItemStyles.SmallWithoutText;
            }
            return style;
        }

        /// <summary>
        /// Falls back to the placeholder icon when no name is given or the image does not load.
        /// </summary>
        private SvgImage GetRibbonIcon(string imageName)
        {
            SvgImage image;
            if (imageName != null)
            {
                image = ImageUtility.GetSvgImage(imageName, true);
                if (image == null)
                {
                    // Load default icon
                    image = ImageUtility.GetSvgImage("WeNeedIcon.svg", true);
                }
            }
            else
            {
                // Load default icon
                image = ImageUtility.GetSvgImage("WeNeedIcon.svg", true);
            }

            return image;
        }

        /// <summary>
        /// Looks up the caption in this order: the form's resource, then each consumer's action
        /// resource with every '1' removed from the ID, then a formatted version of the ID.
        /// </summary>
        private string GetRibbonCaption(string id)
        {
            // Lookup caption in the current form resource file
            string resourceID = mForm.GetType().Name + "_" + id;
            string caption = DefaultRibbonCaptions.ResourceManager.GetString(resourceID);

            // If we didn't find a caption in the current form resources
            // look for one in the relevant action consumers.
            if (caption == null)
            {
                string shortenedID = id.Replace("1", "");

                foreach (ManagedConsumer managed in mManagedConsumers)
                {
                    caption = DefaultActionCaptions.ResourceManager.GetString(managed.Consumer.GetType().Name + "_" + shortenedID);
                    if (caption != null)
                    {
                        break;
                    }
                }
            }

            // Fallback: Transform the id into a caption
            if (caption == null)
            {
                caption = Utility.FormatWord(id);
            }

            return caption;
        }

        /// <summary>
        /// Gets the key tip.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <returns></returns>
        public string GetKeyTip(string caption)
        {
            if (mKeyTipCollection == null)
            {
                mKeyTipCollection = new Dictionary<string, string>();
            }
            if (mKeyTipCollection.ContainsKey(caption))
            {
                return mKeyTipCollection[caption];
            }
            string temp = caption;
            for (int n = 0; n < temp.Length; n++)
            {
                char current = temp[n];
                if (char.IsLetter(current))
                {
                    string keyTip = current.ToString();
                    if (!mKeyTipCollection.Values.Contains(keyTip))
                    {
                        mKeyTipCollection.Add(caption, keyTip);
                        return keyTip;
                    }
                }
            }
            return null;
        }

        #endregion

        private void HandleBarItemClick(object sender, ItemClickEventArgs e)
        {
            DoAction(e.Item, InterfaceFlags.Menu);
        }

        private void HandleBackstageViewItemPressed(object sender, BackstageViewItemEventArgs e)
        {
            HandleBackstageViewButtonCommon(sender);
        }

        private void HandleButtonItemClick(object sender, EventArgs e)
        {
            HandleBackstageViewButtonCommon(sender);
        }

        private void HandleBackstageViewButtonCommon(object sender)
        {
            HideBackstageView();
            // The action is deferred until the backstage has closed, so any dialog it opens is not
            // tied to the closing view.
            mForm.BeginInvoke(new MethodInvoker(() => DoAction(sender, InterfaceFlags.Menu)));
        }

        /// <summary>
        /// Works like BuildMenu, but item ownership is per grid. A command that already exists is
        /// rebuilt for a grid whose sorted identifier list does not contain this FullIdentifier, so
        /// each grid's context menu gets its own item. The control maps then point at the item
        /// built last.
        /// </summary>
        private ToolStripItem BuildContextMenu(ManagedConsumer managed, Action action)
        {
            ToolStripItem command = null;
            if (action.IsContextMenu)
            {
                // ok it can be null
                if (managed.View != null)
                {
                    command = GetActionControlInfo(action.FullIdentifier, true).ContextMenuCommand;
                    if (command != null && managed.View != null)
                    {
                        GetActionConsumerInfoByControl(command).AddConsumer(managed, action);
                    }

                    // Create header if needed
                    bool isToolStripItemNull = command == null;
                    if (!isToolStripItemNull)
                    {
                        if (!mContextMenuActionIdentifiersByGrid.Contains(managed.View.GridControlEx))
                        {
                            isToolStripItemNull = true;
                        }
                        else
                        {
                            ArrayList tempList = (ArrayList)mContextMenuActionIdentifiersByGrid[managed.View.GridControlEx];
                            if (tempList.BinarySearch(action.FullIdentifier) < 0)
                                isToolStripItemNull = true;
                        }
                    }

                    if (isToolStripItemNull)
                    {
                        if (action.IsSeparator)
                        {
                            command = new ToolStripSeparator();
                        }
                        else
                        {
                            command = new ToolStripMenuItem();
                            command.Height = ImageUtility.IconSize.Height;
                            command.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                            command.Text = action.Caption;
                            command.AccessibleName = action.CleanCaption;
                            int imageIndex = GetImageIndex(action);
                            if (imageIndex > -1)
                            {
                                command.Image = mImageList.Images[imageIndex];
                            }
                        }

                        // set the link to this action
                        ActionConsumerInfo actionConsumerInfo = GetOrCreateActionConsumerInfo(managed, action);
                        mActionConsumerInfosByControl.Add(command, actionConsumerInfo);

                        // insert the action(s)
                        Action parentAction = ActionRepository.Instance.GetAction(managed.Consumer, action.ParentIdentifier);
                        ToolStripItem parentCommand = null;
                        ArrayList identifierList = (ArrayList)mContextMenuActionIdentifiersByGrid[managed.View.GridControlEx];
                        if (identifierList == null)
                        {
                            identifierList = new ArrayList();
                            mContextMenuActionIdentifiersByGrid.Add(managed.View.GridControlEx, identifierList);
                        }
                        // The list is kept sorted for BinarySearch, and ~index is the insertion
                        // point.
                        int index = identifierList.BinarySearch(action.FullIdentifier);
                        identifierList.Insert(~index, action.FullIdentifier);

                        GetActionControlInfo(action.FullIdentifier, true).ContextMenuCommand = command;
                        GetActionControlInfo(action.Identifier, false).ContextMenuCommand = command;

                        if (parentAction != null)
                        {
                            parentCommand = BuildContextMenu(managed, parentAction);
                        }

                        ToolStripItemCollection children = null;
                        if (parentCommand != null)
                        {
                            children = ((ToolStripMenuItem)parentCommand).DropDownItems;
                        }
                        else
                        {
                            children = managed.View.GridControlEx.ContextMenuStrip.Items;
                        }

                        if (action.MenuIndex > -1 && children.Count >= action.MenuIndex)
                        {
                            children.Insert(action.MenuIndex, command);
                        }
                        else if (action.MenuPriority == InterfacePriority.None)
                        {
                            children.Add(command);
                        }
                        else
                        {
                            int position;
                            for (position = 0; position < children.Count; position++)
                            {
                                ToolStripItem child = children[position];
                                ActionConsumerInfo info = GetActionConsumerInfoByControl(child);
                                if (info != null && (int)info.Action.MenuPriority < (int)action.MenuPriority)
                                {
                                    break;
                                }
                            }
                            children.Insert(position, command);
                        }

                        if (!action.IsParent)
                        {
                            command.Click += new EventHandler(mContextMenuItemClickHandler);
                        }
                    }
                }
            }

            return command;
        }

        /// <summary>
        /// Toolbar order: non-negative ToolBarIndex values come first, in ascending order; then -1;
        /// then values below -1 in descending order. Example: indexes 2, 0, -3, -1 end up as 0, 2,
        /// -1, -3. Parent actions become drop-down buttons, and their children go into those
        /// drop-downs.
        /// </summary>
        private ToolStripItem BuildToolBar(ManagedConsumer managed, Action action)
        {
            ToolStripItem button = null;
            if (action.IsToolBar)
            {
                // Check that header is not already built
                button = GetActionControlInfo(action.FullIdentifier, true).ToolBarButton;

                // Check if toolstrip or button
                if (button != null)
                {
                    if (managed.View != null)
                    {
                        GetActionConsumerInfoByControl(button).AddConsumer(managed, action);
                    }
                }
                else if (mForm.ShowMenus)
                {
                    if (mForm.MainToolBar.Items.Count == 0)
                    {
                        // make sure we are initialized.
                        mForm.MainToolBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                        mForm.MainToolBar.AutoSize = false;
                        mForm.MainToolBar.Dock = DockStyle.Top;
                        mForm.MainToolBar.ImageList = mImageList;
                        mForm.MainToolBar.ShowItemToolTips = true;
                        mForm.MainToolBar.Size = new Size(mForm.ClientSize.Width, mImageList.ImageSize.Height + 9);
                        mForm.MainToolBar.ImageScalingSize = mImageList.ImageSize;
                        mForm.MainToolBar.Visible = true;
                    }

                    // Create header if needed
                    if (action.IsSeparator)
                    {
                        button = new ToolStripSeparator();
                    }
                    else
                    {
                        if (action.IsParent)
                        {
                            button = new ToolStripDropDownButton();
                            ((ToolStripDropDownButton)button).DropDown = new ContextMenuStrip();
                        }
                        else
                        {
                            button = new ToolStripButton();
                        }

                        button.AccessibleName = button.ToolTipText = action.CleanCaption;
                        button.ImageIndex = GetImageIndex(action);
                    }
                    if (mImageList.ImageSize.Width > 16)
                    {
                        // Large icons get horizontal padding of one fifth of the icon width, for
                        // example 6 px for a 32 px icon.
                        int padding = (int)System.Math.Round((double)(mImageList.ImageSize.Width / 5d));
                        button.Padding = new Padding(padding, 0, padding, 0);
                    }
                    // set the link to this action
                    ActionConsumerInfo actionConsumerInfo = GetOrCreateActionConsumerInfo(managed, action);
                    mActionConsumerInfosByControl.Add(button, actionConsumerInfo);

                    // insert the action(s)
                    Action parentAction = ActionRepository.Instance.GetAction(managed.Consumer, action.ParentIdentifier);
                    ToolStripItem parentCommand = null;
                    GetActionControlInfo(action.FullIdentifier, true).ToolBarButton = button;
                    GetActionControlInfo(action.Identifier, false).ToolBarButton = button;
                    if (parentAction != null && !parentAction.IsSeparator)
                    {
                        parentCommand = BuildToolBar(managed, parentAction);
                    }

                    ToolStripItemCollection children = null;
                    if (parentCommand is ToolStripDropDownButton)
                    {
                        children = ((ToolStripDropDownButton)parentCommand).DropDown.Items;
                    }
                    else
                    {
                        children = mForm.MainToolBar.Items;
                    }

                    int position;
                    for (position = 0; position < children.Count; position++)
                    {
                        ActionConsumerInfo info = GetActionConsumerInfoByControl(children[position]);
                        if (info != null && (
                            // less than the action we want to add, but greater than 0.
                            (action.ToolBarIndex > -1 && (info.Action.ToolBarIndex > action.ToolBarIndex || info.Action.ToolBarIndex < 0)) ||
                            // or the action we want to add hasn't been determined yet (-1) and it is less than 0.
                            (action.ToolBarIndex == -1 && info.Action.ToolBarIndex < -1) ||
                            // or the action we want to add is less than 0, but it is greater than a bunch of actions that haven't been determined yet.
                            (action.ToolBarIndex < -1 && info.Action.ToolBarIndex < action.ToolBarIndex)))
                        {
                            break;
                        }
                    }
                    children.Insert(position, button);

                    if (!action.IsParent)
                    {
                        button.Click += new EventHandler(mToolBarButtonClickHandler);
                    }
                }
            }
            return button;
        }

        /// <summary>
        /// Images are cached in a static list shared by every form, and each name maps to its slot.
        /// Names that fail to load are not cached and return -1, so they are tried again on every
        /// call.
        /// </summary>
        private int GetImageIndex(Action action)
        {
            int imageIndex = -1;
            if (action.ImageName != null && action.ImageName != string.Empty)
            {
                if (!mImageIndices.Contains(action.ImageName))
                {
                    Bitmap theImage = ImageUtility.GetImage(action.ImageName, true);
                    if (theImage != null)
                    {
                        imageIndex = mImageList.Images.Count;
                        mImageList.Images.Add(theImage);
                        mImageIndices.Add(action.ImageName, imageIndex);
                    }
                }
                else
                {
                    imageIndex = (int)mImageIndices[action.ImageName];
                }
            }
            return imageIndex;
        }

        /// <summary>
        /// Rebuilds the shared list in the original index order, so stored indices stay valid after
        /// a style change.
        /// </summary>
        private static void HandleVisualStyleChangedStatic(object sender, EventArgs e)
        {
            mImageList.Dispose();
            mImageList = new ImageList();

            foreach (var entry in mImageIndices.OfType<DictionaryEntry>().OrderBy(x => x.Value))
            {
                mImageList.Images.Add(ImageUtility.GetImage((string)entry.Key, true));
            }
        }

        /// <summary>
        /// Menu items hold Image objects and must be reassigned. Toolbar buttons refer to images by
        /// index, so only the ImageList is swapped.
        /// </summary>
        private void HandleVisualStyleChanged(object sender, EventArgs e)
        {
            // update the menu item icons in case the skin changed (currently only for menu items here, toolbuttons rely on imageIndex)
            foreach (KeyValuePair<object, ActionConsumerInfo> entry in mActionConsumerInfosByControl.Where(x => x.Key is ToolStripMenuItem))
            {
                ToolStripMenuItem menuCommand = (ToolStripMenuItem)entry.Key;
                ActionConsumerInfo actionInfo = entry.Value;
                if (!String.IsNullOrEmpty(actionInfo.Action.ImageName))
                {
                    int imageIndex = GetImageIndex(actionInfo.Action);
                    if (imageIndex > -1)
                    {
                        menuCommand.Image = mImageList.Images[imageIndex];
                    }
                }
            }

            // update imageList for toolbar
            if (mForm.MainToolBar != null)
            {
                mForm.MainToolBar.ImageList = mImageList;
            }
        }

        private void HandleMenuItemClick(object sender, System.EventArgs e)
        {
            DoAction(sender, InterfaceFlags.Menu);
        }

        private void HandleToolBarButtonClick(object sender, System.EventArgs e)
        {
            DoAction(sender, InterfaceFlags.Toolbar);
        }

        public GridHitInfo ContextMenuHitInfo { get; private set; }

        /// <summary>
        /// Before dispatch, the hit info stored on the context menu is exposed through
        /// ContextMenuHitInfo. It is always cleared afterwards, even when the action throws.
        /// </summary>
        private void HandleContextMenuItemClick(object sender, System.EventArgs e)
        {
            try
            {
                var strip = sender as ToolStripMenuItem;
                if (strip != null)
                {
                    // hit info is available through this context menu
                    var context = (strip.Owner as ContextMenuStrip);
                    if (context != null)
                    {
                        ContextMenuHitInfo = context.Tag as GridHitInfo;
                    }
                }

                DoAction(sender, InterfaceFlags.ContextMenu);
            }
            finally
            {
                ContextMenuHitInfo = null;
            }
        }

        /// <summary>
        /// Resolves the short Identifier to the control for the interface. Calling
        /// GetActionControlInfo creates an empty entry for an unknown ID, so this never gets null
        /// and the call ends up doing nothing.
        /// </summary>
        public void DoAction(string identifier, InterfaceFlags chosenInterface)
        {
            ActionControlInfo info = GetActionControlInfo(identifier, false);
            if (info != null)
            {
                // determine which control was clicked
                object chosenControl = null;
                // The Menu and Toolbar lookups only match ToolStripMenuItem and ToolStripButton.
                // Drop-down buttons and separators resolve to null, and nothing runs.
                if (chosenInterface == InterfaceFlags.Menu)
                {
                    chosenControl = info.MenuCommand as ToolStripMenuItem;
                }
                else if (chosenInterface == InterfaceFlags.Toolbar)
                {
                    chosenControl = info.ToolBarButton as ToolStripButton;
                }
                else if (chosenInterface == InterfaceFlags.ContextMenu)
                {
                    chosenControl = info.ContextMenuCommand;
                }
                DoAction(chosenControl, chosenInterface);
            }
        }

        public object GetControl(string identifier, InterfaceFlags chosenInterface)
        {
            object chosenControl = null;
            ActionControlInfo info = GetActionControlInfo(identifier, false);
            if (info != null)
            {
                if (chosenInterface == InterfaceFlags.Menu)
                {
                    chosenControl = info.MenuCommand as ToolStripMenuItem;
                }
                else if (chosenInterface == InterfaceFlags.Toolbar)
                {
                    chosenControl = info.ToolBarButton as ToolStripButton;
                }
                else if (chosenInterface == InterfaceFlags.ContextMenu)
                {
                    chosenControl = info.ContextMenuCommand;
                }
            }
            return chosenControl;
        }

        public void PerformClick(string identifier, InterfaceFlags chosenInterface)
        {
            ActionControlInfo info = GetActionControlInfo(identifier, false);
            if (info != null)
            {
                // Determine which control was clicked.
                if (chosenInterface == InterfaceFlags.Menu)
                {
                    ToolStripMenuItem menuItem = info.MenuCommand as ToolStripMenuItem;

                    if (menuItem != null)
                    {
                        menuItem.PerformClick();
                    }
                }
                else if (chosenInterface == InterfaceFlags.Toolbar)
                {
                    ToolStripButton button = info.ToolBarButton as ToolStripButton;

                    if (button != null)
                    {
                        button.PerformClick();
                    }
                }
                else if (chosenInterface == InterfaceFlags.ContextMenu)
                {
                    ToolStripItem item = info.ContextMenuCommand;

                    if (item != null)
                    {
                        item.PerformClick();
                    }
                }
            }
        }

        /// <summary>
        /// Runs a clicked or requested command. The control is mapped back to its
        /// ActionConsumerInfo, and the consumer that is active right now is chosen for it. Enabled
        /// and visible are then checked again with fresh, uncached selections, because the state
        /// may have changed since the last availability pass. A control with no mapping or no
        /// active consumer does nothing.
        /// </summary>
        private void DoAction(object chosenControl, InterfaceFlags chosenInterface)
        {
            if (chosenControl != null)
            {
                // check that we have a control
                ActionConsumerInfo actionInfo = GetActionConsumerInfoByControl(chosenControl);

                if (actionInfo != null)
                {
                    ManagedConsumer managed = actionInfo.GetActiveConsumer(this, chosenInterface);
                    if (managed != null)
                    {
                        Action action = actionInfo.GetActionForConsumer(managed);
                        // Commit is requested before the selection is read. Closing editors can
                        // change the selected objects and the values in them.
                        if (action.IsCommitChangesBeforeExecute)
                        {
                            OnRequestCommitChanges();
                        }
                        // mIsUpdatingActionAvailability is false outside an update pass, so these
                        // calls query the controller and view directly instead of reading the
                        // caches.
                        ArrayList selectedObjects = GetSelectedObjects(managed);
                        ArrayList selectedColumnNames = GetSelectedColumnNames(managed);
                        BusinessObjectActionEventArgs arguments = new BusinessObjectActionEventArgs(action, mForm, chosenControl, chosenInterface, managed.Job, managed.View, managed.Controller, selectedObjects, selectedColumnNames);

                        // at this point, check again that the action is enabled and visible before executing it.
                        if (GetIsEnabled(managed, arguments) && managed.Consumer.IsActionVisible(actionInfo.Action, arguments))
                        {
                            action.Do(managed.Consumer, new object[] { action, arguments });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Open cell editors are closed first, so their pending values reach the data before the
        /// subscribers commit it.
        /// </summary>
        protected void OnRequestCommitChanges()
        {
            DialogManager.Instance.RecurseCloseEditors();

            if (RequestCommitChanges != null)
            {
                RequestCommitChanges(this, EventArgs.Empty);
            }
        }
    }
}
