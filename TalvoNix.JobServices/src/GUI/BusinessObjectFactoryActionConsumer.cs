/*
 * Decides which Edit actions a business object grid or register offers, and carries out New, Open,
 * Delete, Cut, Copy, Paste and Fill Down on the selected business objects. IsActionVisible and
 * IsActionEnabled both start from IsActionAvailableByDefault, apply per-action rules, and then let
 * the factory change the result through a ref flag. Paste depends on state shared through the
 * controller. The Paste branch of IsActionEnabled stores the destination objects and the allowed
 * insert action in mPasteBusinessObjects and mPasteAction, and HandleActionPaste and
 * PasteBusinessObjects later read those fields, so they reflect the clipboard as it was at the
 * last enabled check. The Cut, Copy and Paste handlers first give an active text editor or find
 * box the operation, and only fall back to business objects or block text when neither is active.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.NetworkServices.Common;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UtilityServices.ExtensionMethods;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices.GUI
{
    //==========================================================================
    public class BusinessObjectFactoryActionConsumer : IActionConsumer
    {
        /// <summary>
        /// Key for the fill-down confirmation. HandleActionFillDown uses it both to read any stored
        /// user response and to identify the confirmation prompt.
        /// </summary>
        private const string ConfirmFillDownResponseCode = "ConfirmFillDown";
        
        //----------------------------------------------------------------------
        public BusinessObjectFactoryActionConsumer(BusinessObjectFactory factory)
        {
            // Kept in mFactory, which every availability check and the paste and fill-down
            // handlers consult.
            mFactory = factory;
        }

        //----------------------------------------------------------------------
        public BusinessObjectFactory Factory { get { return mFactory; } }
        
        //----------------------------------------------------------------------
        public bool IsFocusRequired { get { return true; } }
        
        //----------------------------------------------------------------------
        public virtual bool IsActionAvailable(Action action)
        {
            // On a cloud-locked factory, Open and Copy are the only children of the Edit menu that
            // stay available. Every other action whose parent is Edit returns false, and actions
            // with any other parent are not affected.
            if (mFactory.IsCloudLockedFactory && action.ParentIdentifier == "Edit")
            {
                switch (action.Identifier)
                {
                    case "EditOpen":
                    case "EditCopy":
                        // Leaving the switch falls through to the final return true.
                        break;

                    default:
                        return false;
                }
            }

            return true;
        }

        //----------------------------------------------------------------------
        public virtual bool IsActionVisible(Action action, ActionEventArgs e)
        {
            // The cast assumes callers always pass BusinessObjectActionEventArgs; any other
            // ActionEventArgs would raise InvalidCastException here.
            BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;
            
            bool visible = IsActionAvailableByDefault(action, args);

            if (visible)
            {
                // Outside a register (the chosen interface is not Register and the parent form is
                // not an IRegisterForm), only the top-level Edit action stays visible and every
                // other default-available action is hidden.
                if (args.ChosenInterface != InterfaceFlags.Register &&
                    !(args.ParentForm is IRegisterForm))
                {
                    visible = action.Identifier == "Edit";
                }
                else if (action.Identifier == "EditOpen")
                {
                    // Open needs a non-empty selection.
                    visible = !args.IsEmptySelection;

                    if (visible)
                    {
                        // The first selected object decides visibility: it must resolve to a
                        // record-dialog object that can be displayed in a record, and the chosen
                        // interface must not be Edit. If GetRecordDialogBusinessObject returns
                        // null, Open is hidden.
                        BusinessObject bo = args.FirstObject.GetRecordDialogBusinessObject();
                        visible = bo != null && bo.CanBeDisplayedInRecord && e.ChosenInterface != InterfaceFlags.Edit;
                    }
                }
            }

            // The factory gets the last word and may overturn the default result through the ref
            // parameter, in either direction.
            mFactory.VerifyIsActionVisible(action, args.IsDetailView,
                                          e.ChosenInterface, ref visible);
            
            return visible;
        }

        //----------------------------------------------------------------------
        public virtual bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;
            
            // Starts from the same default rule as visibility. The branches below test
            // args.Action.Identifier and only recompute the flag for their own action; any other
            // identifier keeps the default.
            bool enabled = IsActionAvailableByDefault(action, args);

            if (enabled)
            {
                if (args.Action.Identifier == "EditOpen")
                {
                    ArrayList failedReadLockObjects;
                    // Only the boolean result is used; the list of objects that failed the read
                    // lock is discarded.
                    enabled = !args.IsEmptySelection &&
                              RegisterController.CanOpenBusinessObjects(args.SelectedObjects,
                                                                       out failedReadLockObjects);
                }
                else if (args.Action.Identifier == "EditNew")
                {
                    // New is enabled on an unlocked factory. On a locked factory it is enabled
                    // only in a detail view whose primary view shows a new-item row. The cast
                    // assumes that primary view is a GridView.
                    enabled = !mFactory.IsLockedFactory ||
                              (args.IsDetailView && 
                               ((GridView)args.Grid.PrimaryView).OptionsView.NewItemRowPosition != NewItemRowPosition.None);
                }
                else if (args.Action.Identifier == "EditDelete" || args.Action.Identifier == "EditCut")
                {
                    // Delete and Cut are disabled for an empty selection, a locked factory or
                    // block-select mode. Otherwise a single object that cannot be deleted disables
                    // the action for the whole selection.
                    if (args.IsEmptySelection || mFactory.IsLockedFactory ||
                        (args.View != null && args.View.GridControlEx.IsBlockSelectEnabled))
                    {
                        enabled = false;
                    }
                    else
                    {
                        foreach (BusinessObject bo in args.SelectedObjects)
                        {
                            if (!bo.CanBeDeleted)
                            {
                                enabled = false;
                                break;
                            }
                        }
                    }
                }
                else if (args.Action.Identifier == "EditCopy")
                {
                    // Copy only needs a non-empty selection.
                    enabled = !args.IsEmptySelection;
                }
                else if (args.Action.Identifier == "EditPaste")
                {
                    // Paste starts disabled and stays disabled without a controller, because the
                    // paste state computed below is stored on the controller.
                    enabled = false;

                    if (args.Controller != null)
                    {
                        // Besides deciding enablement, this branch caches on the controller the
                        // destinations and the insert action that PasteBusinessObjects and
                        // HandleActionPaste later use.
                        ClipboardInfo info = BusinessObjectManager.Instance.GetClipboardInfo(true);

                        if (info != null && info.BusinessObjectUids.Count > 0)
                        {
                            // The first destination object stands in for the whole destination
                            // list when the factory is asked which insert action is allowed.
                            ArrayList destObjects = GetInsertDestinationObjects(args);
                            args.Controller.mPasteBusinessObjects = destObjects;

                            BusinessObject destObject = null;
                            
                            if (destObjects != null && destObjects.Count > 0)
                            {
                                destObject = (BusinessObject)destObjects[0];
                            }

                            ArrayList sourceObjects = info.BusinessObjects;
                            
                            // The clipboard lists UIDs but resolved no objects, so the action is
                            // None and only plain text below can still enable Paste.
                            if (sourceObjects.Count == 0)
                            {
                                args.Controller.mPasteAction = BusinessObjectFactory.InsertActionFlags.None;
                            }
                            else if (mFactory.UseArrayListInGetAllowedInsertAction)
                            {
                                args.Controller.mPasteAction = mFactory.GetAllowedInsertAction(args.Job,
                                                                            sourceObjects,
                                                                            destObject,
                                                                            !info.IsCut);
                            }
                            else
                            {
                                args.Controller.mPasteAction = mFactory.GetAllowedInsertAction(args.Job,
                                                                            (BusinessObject)sourceObjects[0],
                                                                            destObject,
                                                                            !info.IsCut);
                            }
                            
                            // A link or move is accepted for cut or copied data, but a copy result
                            // only enables Paste when the clipboard was filled by Copy; cut data
                            // that allows only copy leaves Paste disabled unless plain
                            // text is available.
                            if ((args.Controller.mPasteAction &
                                BusinessObjectFactory.InsertActionFlags.Link) > 0)
                            {
                                enabled = true;
                            }
                            else if ((args.Controller.mPasteAction &
                                BusinessObjectFactory.InsertActionFlags.Move) > 0)
                            {
                                enabled = true;
                            }
                            else if (!info.IsCut &&
                                (args.Controller.mPasteAction &
                                BusinessObjectFactory.InsertActionFlags.Copy) > 0)
                            {
                                enabled = true;
                            }
                        }

                        // If no object insert applies but the clipboard holds text, Paste becomes
                        // a text paste. Clearing the destinations and setting None makes
                        // HandleActionPaste route to PasteBlock.
                        if (!enabled && BusinessObjectManager.Instance.IsClipboardTextAvailable(true))
                        {
                            //Allow paste from external source
                            args.Controller.mPasteBusinessObjects = null;
                            args.Controller.mPasteAction = BusinessObjectFactory.InsertActionFlags.None;
                            enabled = true;
                        }
                    }
                }
                else if (args.Action.Identifier == "EditFillDown")
                {
                    // Fill Down needs a view outside block-select mode, a focused column and at
                    // least two selected objects: the focused source plus at least one target.
                    enabled = args.ActualView != null && !args.ActualView.IsBlockSelectEnabled &&
                              args.ActualView.FocusedColumn != null && args.SelectedObjectCount > 1;

                    if (enabled)
                    {
                        BusinessObject focusedObject = args.ActualView.GetFocusedRow() as BusinessObject;
                        string columnName = args.ActualView.FocusedColumn.FieldName;
                        ColumnInfo column = Factory.GetColumnInfo(columnName);
                        
                        // The focused row must be a BusinessObject, the column must be known to
                        // the factory and not unique, and at least one other selected object must
                        // have the column writable. Example: with three rows selected and both
                        // non-focused rows read-only in that column, Fill Down stays disabled.
                        enabled = focusedObject != null && column != null && !column.IsUniqueField &&
                                  args.SelectedObjects.OfType<BusinessObject>().Any(x =>
                                                                                    (x != focusedObject) && !x.IsColumnReadOnly(columnName, InputSource.Normal));
                    }
                }
            }
            
            // As with visibility, the factory can override the computed flag.
            mFactory.VerifyIsActionEnabled(action, args.IsDetailView,
                                          e.ChosenInterface, ref enabled);
            
            return enabled;
        }

        //----------------------------------------------------------------------
        protected virtual ArrayList GetInsertDestinationObjects(BusinessObjectActionEventArgs args)
        {
            // Paste destinations prefer the controller's record business objects. A null or empty
            // list falls back to the grid selection, which may itself be empty.
            ArrayList destObjects = args.Controller.RecordBusinessObjects;

            if ((destObjects == null || destObjects.Count == 0))
            {
                destObjects = args.SelectedObjects;
            }

            return destObjects;
        }

        //----------------------------------------------------------------------
        protected virtual bool IsActionAvailableByDefault(Action action, BusinessObjectActionEventArgs args)
        {
            // In a writable view every action is available by default. A read-only view outside
            // selection mode allows only File, Edit, EditCopy and EditOpen, and a read-only view
            // in selection mode starts with nothing.
            bool actionAvailable = !args.IsReadOnlyView || (
                !args.IsSelectionMode && (action.Identifier == "File" || action.Identifier == "Edit" ||
                                          action.Identifier == "EditCopy" || action.Identifier == "EditOpen"));

            // In read-only selection mode, a SelectionRegister that can show its menu re-enables
            // Edit, EditNew and EditCopy. Open stays unavailable there.
            if (!actionAvailable && args.IsSelectionMode)
            {
                SelectionRegister register = args.ParentForm as SelectionRegister;

                if (register != null && register.CanShowMenu)
                {
                    if (action.Identifier == "Edit" || action.Identifier == "EditNew" ||
                        action.Identifier == "EditCopy")
                    {
                        actionAvailable = true;
                    }
                }
            }

            return actionAvailable;
        }
        
        //----------------------------------------------------------------------
        public virtual Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
        {
            // The action's own dialog type is the default.
            Type destDialogType = action.DestinationDialogType;

            // For Open, the first selected object's record-dialog object supplies the type, so a
            // mixed selection opens with the first object's dialog type. If it resolves to null,
            // the action's type is kept.
            if (action.Identifier == "EditOpen" && selectedObjects != null && selectedObjects.Count > 0)
            {
                BusinessObject selectedObject = (BusinessObject)selectedObjects[0];
                selectedObject = selectedObject.GetRecordDialogBusinessObject();

                if (selectedObject != null)
                {
                    destDialogType = selectedObject.GetRecordDialogType();
                }
            }

            return destDialogType;
        }
        
        //----------------------------------------------------------------------
        protected virtual void HandleActionNew(object sender, BusinessObjectActionEventArgs e)
        {
            try
            {
                GridViewEx view = e.ActualView;
                
                // UpdateCurrentRow commits pending edits in the current row. A new object is
                // created and opened only when that returns true, so a row that fails to commit
                // blocks New. A HideException is caught and ignored here.
                if (view != null && view.UpdateCurrentRow())
                {
                    e.Controller.CreateNewBusinessObjectAndOpen();
                }
            }
            catch (HideException) {}
        }
        
        //----------------------------------------------------------------------
        protected virtual void HandleActionOpen(object sender, BusinessObjectActionEventArgs e)
        {
            e.Controller.OpenBusinessObjects(e.SelectedObjects);
        }
        
        //----------------------------------------------------------------------
        protected virtual void HandleActionDelete(object sender, BusinessObjectActionEventArgs e)
        {
            e.Controller.DeleteBusinessObjects(e.SelectedObjects, true);
        }

        //----------------------------------------------------------------------
        protected virtual void HandleActionCut(object sender, BusinessObjectActionEventArgs e)
        {
            if (e.Grid != null)
            {
                // An active text editor (other than a LookUpEdit) or the grid's find box takes Cut
                // first, so cutting while typing affects text rather than rows. In block-select
                // mode the command is only logged. Otherwise the selection goes to the clipboard
                // as cut data together with the visible column names.
                TextEdit editor = e.Grid.FocusedView.ActiveEditor as TextEdit;
                MRUEdit findEdit = e.ActualView.GetActiveFindMRUEdit();
                
                if (editor != null && !(editor is LookUpEdit))
                {
                    editor.Cut();
                }
                else if (findEdit != null)
                {
                    findEdit.Cut();
                }
                else if (e.Grid.IsBlockSelectEnabled)
                {
                    LogManager.Log(Level.Information, "The '{0}' command is invalid while in Block Select mode.", e.Action.CleanCaption);
                }
                else
                {
                    BusinessObjectManager.Instance.SetClipboardData(e.SelectedObjects, true,
                                    e.ActualView.GetVisibleColumnNames());
                }

                // Repaints the grid whichever branch ran.
                e.Grid.Refresh();
            }
        }
        
        //----------------------------------------------------------------------
        protected virtual void HandleActionCopy(object sender, BusinessObjectActionEventArgs e)
        {
            // Uses the same precedence as Cut: text editor, then find box, then block selection,
            // then the selected objects as copied (not cut) data.
            TextEdit editor = e.ActualView.ActiveEditor as TextEdit;
            MRUEdit findEdit = e.ActualView.GetActiveFindMRUEdit();
            
            if (editor != null && !(editor is LookUpEdit))
            {
                editor.Copy();
            }
            else if (findEdit != null)
            {
                findEdit.Copy();
            }
            else if (e.Grid != null && e.Grid.IsBlockSelectEnabled && e.Grid.BlockSelectView != null)
            {
                // The list is created lazily, so when GetColumns returns null or an empty list the
                // clipboard receives null column names rather than an empty list. Each column
                // entry contributes only its first string.
                ArrayList columnNames = null;
                var columns = e.Grid.BlockSelectView.BlockSelector.GetColumns();
                if (columns != null)
                {
                    columns.ForEach(delegate(string[] column) {
                        if (columnNames == null)
                        {
                            columnNames = new ArrayList(columns.Count);
                        }
                        columnNames.Add(column[0]);
                    });
                }

                ArrayList rows = e.Grid.BlockSelectView.BlockSelector.GetRows();
                BusinessObjectManager.Instance.SetClipboardData(rows, false, columnNames);
            }
            else
            {
                BusinessObjectManager.Instance.SetClipboardData(e.SelectedObjects, false,
                                                            e.ActualView.GetVisibleColumnNames());
            }
        }
        
        //----------------------------------------------------------------------
        protected virtual void HandleActionPaste(object sender, BusinessObjectActionEventArgs e)
        {
            // Order of precedence: text editor, then find box, then a block or text paste when in
            // block-select mode or when the enabled check left mPasteAction at None, and otherwise
            // a business object paste.
            if (e.ActualView != null)
            {
                TextEdit editor = e.ActualView.ActiveEditor as TextEdit;
                MRUEdit findEdit = e.ActualView.GetActiveFindMRUEdit();

                try
                {
                    if (editor != null && !(editor is LookUpEdit))
                    {
                        editor.Paste();
                    }
                    else if (findEdit != null)
                    {
                        // When the find box still shows the grid's localized find placeholder,
                        // that text is cleared first so the pasted text replaces it instead of
                        // being appended to it.
                        if (findEdit.Text == GridLocalizer.Active.GetLocalizedString(GridStringId.FindControlFindIncrementalText))
                        {
                            findEdit.Text = string.Empty;
                        }
                        findEdit.Paste();
                    }
                    else if (e.Grid.IsBlockSelectEnabled ||
                    (e.Controller.mPasteAction == BusinessObjectFactory.InsertActionFlags.None))
                    {
                        PasteBlock(e);
                    }
                    else
                    {
                        PasteBusinessObjects(e);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the paste paths is logged and not rethrown.
                    LogManager.Log(ex);
                }
            }
        }
        
        //----------------------------------------------------------------------
        private void PasteBlock(BusinessObjectActionEventArgs e)
        {
            IDataObject ido = null;
            
            try
            {
                // Clipboard access can throw, for example when another process holds the
                // clipboard. The failure is swallowed and leaves ido null, so nothing is pasted.
                ido = Clipboard.GetDataObject();
            }
            catch{}

            if (ido != null && ido.GetDataPresent(DataFormats.UnicodeText))
            {
                string block = (string)ido.GetData(DataFormats.UnicodeText);
                GridViewEx view = e.ActualView;

                if (view.FocusedColumn != null)
                {
                    BlockSelectionInfo bsi = null;
                    
                    // When the clipboard carries a BlockSelectionInfo under this custom format,
                    // that object supplies the block dimensions. Otherwise they are derived from
                    // the Unicode text itself.
                    if (ido.GetDataPresent("BidBuildBlockSelectionInfo"))
                    {
                        bsi = (BlockSelectionInfo)
                            ido.GetData("BidBuildBlockSelectionInfo");
                    }
                    else
                    {
                        bsi = new BlockSelectionInfo(block);
                    }
                    
                    // A block with zero rows or zero columns is ignored.
                    if (bsi.Columns > 0 && bsi.Rows > 0)
                    {
                        // The target is anchored at the focused column's visible index and at
                        // either the block selection's top row or the focused row. Example:
                        // visible index 2, a block of 3 columns by 4 rows and anchor row 5 give
                        // columns 2 to 4 and rows 5 to 8.
                        int index = view.FocusedColumn.VisibleIndex;
                        int rowIndex = view.IsBlockSelectEnabled ?
                                       view.BlockSelector.Block.Y1 : view.FocusedRowHandle;

                        var columnNames = view.GetBlockColumns(index,
                                                        index + bsi.Columns - 1);
                        
                        ArrayList paste_business_objects = view.GetBlockRows(rowIndex,
                                                                        rowIndex + bsi.Rows - 1);

                        // Passed to InsertBlock together with the record objects, the target rows,
                        // the target columns and the raw text.
                        bool isNewRowDisplayed = view.OptionsView.NewItemRowPosition != NewItemRowPosition.None;
                        
                        var requests = mFactory.InsertBlock(e.Job,
                                                        isNewRowDisplayed,
                                                        e.Controller.RecordBusinessObjects,
                                                        paste_business_objects,
                                                        columnNames,
                                                        block);

                        // Each returned request goes to the controller's HandleUndoRequest in the
                        // order returned. A null result records nothing.
                        if (requests != null)
                        {
                            foreach (IRequest request in requests)
                            {
                                e.Controller.HandleUndoRequest(request);
                            }
                        }
                    }
                }
            }
        }

        //----------------------------------------------------------------------
        private void PasteBusinessObjects(BusinessObjectActionEventArgs e)
        {
            // The wait cursor is shown until the using block disposes it.
            using (new WaitCursor())
            {
                ClipboardInfo info = BusinessObjectManager.Instance.GetClipboardInfo(false);

                if (info != null)
                {
                    BusinessObjectFactory.InsertActionFlags actions = BusinessObjectFactory.InsertActionFlags.None;

                    // Cut data is moved. Copied data is copied unless the cached action is exactly
                    // Link, in which case it is linked. Example: a cached Link|Copy is not equal
                    // to Link, so it becomes Copy.
                    if (info.IsCut)
                    {
                        actions = BusinessObjectFactory.InsertActionFlags.Move;
                    }
                    else if (e.Controller.mPasteAction != BusinessObjectFactory.InsertActionFlags.Link)
                    {
                        actions = BusinessObjectFactory.InsertActionFlags.Copy;
                    }
                    else
                    {
                        actions = e.Controller.mPasteAction;
                    }

                    if (actions != BusinessObjectFactory.InsertActionFlags.None)
                    {
                        GridViewEx view = e.ActualView;

                        ArrayList sourceList = BusinessObjectManager.
                            Instance.RetrieveClipboardBusinessObjects(info);

                        if (sourceList != null && sourceList.Count > 0)
                        {
                            BusinessObject gridBo = view.GetFocusedRow() as BusinessObject;

                            // The factory decides from the sources, the focused row and whether
                            // this is a copy whether to add the Insert flag.
                            if (mFactory.UseInsertWhenPaste(sourceList, gridBo, !info.IsCut))
                            {
                                actions |= BusinessObjectFactory.InsertActionFlags.Insert;
                            }

                            // The destinations are the ones cached by the last enabled check, not
                            // the current selection.
                            ArrayList destList = mFactory.InsertBusinessObjects(e.Job, e.Controller.mPasteBusinessObjects,
                                                                                sourceList, actions, false);

                            // The inserted objects are recorded as one undo step named "Undo
                            // paste" and then selected.
                            if (destList.Count > 0)
                            {
                                e.Controller.PrepareUndoInsertionRequest(destList, "Undo paste");
                                e.Controller.SelectBusinessObjects(destList, true, true);

                                // Focus goes back to the originally focused object by key. The
                                // call is queued with BeginInvoke so it runs after the current
                                // paste work.
                                if (gridBo != null)
                                {
                                    //When focused business object is removed
                                    //this fail in focusing next row
                                    GuiThreadInvoker.BeginInvoke(new Func<BusinessObject, bool, bool>(view.FocusRowByKey),
                                                                 gridBo, false);
                                }

                                // After a copy, a grid recalculation is queued in the same way.
                                if ((actions & BusinessObjectFactory.InsertActionFlags.Copy) > 0)
                                {
                                    GuiThreadInvoker.BeginInvoke(new Action<bool>(e.Grid.Recalc), true);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        //----------------------------------------------------------------------
        protected virtual void HandleActionFillDown(object sender, BusinessObjectActionEventArgs e)
        {
            // Repeats the enabled check's basic guards, so a direct call with fewer than two
            // selected objects does nothing.
            if (e.ActualView == null || e.ActualView.FocusedColumn == null || e.SelectedObjectCount < 2)
            {
                return;
            }

            try
            {
                BusinessObject focusedObject = e.ActualView.GetFocusedRow() as BusinessObject;

                if (focusedObject == null)
                {
                    return;
                }

                // The focused object may map the column name for paste, and the enabled check used
                // the unmapped name. The value copied is the focused object's display value. The
                // targets are the other selected objects that are writable in the mapped column.
                string columnName = focusedObject.MapColumnNameForPaste(e.ActualView.FocusedColumn.FieldName);
                object columnValue = focusedObject.GetDisplayColumnValue(columnName);
                ArrayList records = new ArrayList(e.SelectedObjects.OfType<BusinessObject>()
                                        .Where(x => (x != focusedObject) && !x.IsColumnReadOnly(columnName, InputSource.Normal)).ToArray());

                // The prompt appears only when no response is stored. Any stored, non-empty
                // response skips it regardless of its value. The message shows the value text and
                // the number of target records, and declining leaves the data unchanged.
                bool[] responses = UserPreferences.GetUserResponse(ConfirmFillDownResponseCode);

                if (responses == null || responses.Length == 0)
                {
                    string message = string.Format(UIContent.PromptConfirmFillDown,
                                                   focusedObject.GetColumnValueText(columnName, true, false), records.Count);

                    if (!BusinessObjectManager.Instance.GetConfirmationFromUser(ConfirmFillDownResponseCode, message, focusedObject, false, true))
                    {
                        return;
                    }
                }

                bool handled;

                // The factory applies the value to all targets as one data column event and
                // returns its undo request. The handled flag is not used.
                IRequest undoRequest = mFactory.ProcessDataColumnEvent(records, columnName, columnValue,
                                                                       InputSource.Normal, out handled);
                
                // Without a controller the change still applies, but no undo is recorded.
                if (e.Controller != null)
                {
                    e.Controller.HandleUndoRequest(undoRequest);
                }
            }
            catch (Exception x)
            {
                // Failures are logged, passed to the shared error handler and not rethrown.
                LogManager.Log(x);
                ErrorHandler.HandleExceptionStatic(x);
            }
        }

        //----------------------------------------------------------------------
        public bool IsEditNewAllowed(Job job, HDBaseForm form, GridViewEx view)
        {
            // For a library job, a user who is not authorized cannot create new objects, whatever
            // the action rules say.
            if (job != null && job.IsLibraryJob && !job.IsUserAuthorized)
            {
                return false;
            }
            
            Action action = ActionRepository.Instance.GetAction(this, "EditNew");
            // Builds minimal event args with no interface, grid or controller, and asks the
            // EditNew action whether it is enabled for the factory's table.
            var args = new BusinessObjectActionEventArgs(action, form, null, InterfaceFlags.None, job, view, null, null, null);
            return action.GetIsEnabled(this, mFactory.TableName, null, args);
        }

        //======================================================================
        protected BusinessObjectFactory mFactory;
    }
}
