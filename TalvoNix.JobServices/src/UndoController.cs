/*
 * Gathers undo requests raised by a parent controller, its child controllers and their factories
 * onto one last-in-first-out stack, and replays them on Undo. The constructor creates the handler
 * delegates once; AddChildController reuses them to subscribe and HDDispose to unsubscribe, so
 * each controller and factory is tracked in a list and joined only once. Factory callbacks that
 * arrive on the business-object thread are re-posted to the GUI thread before they touch the
 * stack. A UID change in the parent's job is written into every stored request, so later replays
 * still find their objects.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using TalvoNix;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices
{
    public class UndoController : DisposableBaseController
    {
        /// <summary>
        /// Delegate shapes matching the two public Process methods, used only to re-post those
        /// calls through GuiThreadInvoker.BeginInvoke.
        /// </summary>
        private delegate void ProcessCustomUndoColumnChangeRequestHandler(Guid originatingRequestUID, Guid businessObjectUID,
                                                                          string columnName, object oldValue, object newProposedValue);
        private delegate void ProcessCustomUndoWorkRequestHandler(Guid originatingRequestID, IRequest undoRequest);

        /// <summary>
        /// Raised after each non-null request is pushed, before any record-dialog dirty marking.
        /// </summary>
        public event EventHandler UndoQueued;

        [NonDisposable(SetToNull = true)]
        private IUndoableController                                 mParentController                   = null;

        /// <summary>
        /// Controllers and factories already subscribed; they block double subscription and tell
        /// HDDispose what to detach.
        /// </summary>
        private ArrayList                                           mUndoableControllers                = new ArrayList();
        private ArrayList                                           mFactories                          = new ArrayList();

        /// <summary>
        /// Holds IRequest entries; enumerating it runs from the most recently pushed entry down.
        /// </summary>
        private Stack                                               mUndoStack                          = new Stack();

        private UndoRequestHandler                                  mUndoRequestHandler                 = null;
        private BusinessObjectFactory.UndoCustomWorkRequestEventHandler      mCustomUndoWorkRequestHandler       = null;
        private BusinessObjectFactory.UndoCustomColumnChangeEventHandler     mCustomUndoColumnChangeHandler      = null;

        public UndoController(IUndoableController parentController)
        {
            mParentController = parentController;

            mUndoRequestHandler = new UndoRequestHandler(HandleUndoRequest);
            mCustomUndoWorkRequestHandler = new BusinessObjectFactory.UndoCustomWorkRequestEventHandler(HandleCustomUndoWorkRequest);
            mCustomUndoColumnChangeHandler = new BusinessObjectFactory.UndoCustomColumnChangeEventHandler(HandleCustomUndoColumnChangeRequest);

            // The parent is registered like any child, so its own undo requests and its factory's
            // custom events reach this stack.
            AddChildController(mParentController);

            // Kept for the life of this controller and removed again in HDDispose.
            BusinessObjectFactory.BusinessObjectUidChanged += HandleBusinessObjectUidChanged;
        }

        public void AddChildController(IUndoableController controller)
        {
            // A controller already present is ignored, and a factory shared by several controllers
            // is subscribed once; a null factory only skips the factory step.
            if (mUndoableControllers.Contains(controller) == false)
            {
                mUndoableControllers.Add(controller);
                controller.UndoRequest += mUndoRequestHandler;

                BusinessObjectFactory factory = controller.Factory;
                if (factory != null &&
                    mFactories.Contains(factory) == false)
                {
                    mFactories.Add(factory);
                    factory.UndoCustomColumnChange += mCustomUndoColumnChangeHandler;
                    factory.UndoCustomWorkRequest += mCustomUndoWorkRequestHandler;
                }
            }
        }

        public void Push(IRequest undoRequest)
        {
            // Null requests are ignored, so nothing is raised or marked dirty for them.
            if (undoRequest == null)
            {
                return;
            }

            mUndoStack.Push(undoRequest);

            if (UndoQueued != null)
            {
                UndoQueued(this, EventArgs.Empty);
            }

            // With a record dialog as parent, a column-change undo calls SetRecordDirty(false),
            // while any other undo passes its target when that is a business object, or calls the
            // parameterless overload otherwise.
            if (mParentController is RecordDialogController)
            {
                RecordDialogController controller = (RecordDialogController) mParentController;

                if (undoRequest.Data is ColumnChangeRequest)
                {
                    controller.SetRecordDirty(false);
                }
                else
                {
                    WorkRequest request = undoRequest.Data as WorkRequest; // Note: This should never fail.
                    if (request.Target is BusinessObject)
                    {
                        controller.SetRecordDirty((BusinessObject) request.Target);
                    }
                    else
                    {
                        controller.SetRecordDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Shared handler for the UndoRequest event of every registered controller.
        /// </summary>
        private void HandleUndoRequest(IRequest undoRequest)
        {
            Push(undoRequest);
        }

        /// <summary>
        /// Both factory callbacks drop the job argument and forward to the public methods, which do
        /// the thread check.
        /// </summary>
        private void HandleCustomUndoColumnChangeRequest(Job job, Guid originatingRequestID, Guid businessObjectUID,
                                                         string columnName, object oldValue, object newProposedValue)
        {
            ProcessCustomUndoColumnChangeRequest(originatingRequestID, businessObjectUID, columnName, oldValue, newProposedValue);
        }

        private void HandleCustomUndoWorkRequest(Job job, Guid originatingRequestID, IRequest undoRequest)
        {
            ProcessCustomUndoWorkRequest(originatingRequestID, undoRequest);
        }

        public bool HasUndo
        {
            get
            {
                return (mUndoStack.Count > 0);
            }
        }

        /// <summary>
        /// Discards every entry without replaying it.
        /// </summary>
        public void ClearUndo()
        {
            mUndoStack.Clear();
        }

        /// <summary>
        /// Empties the stack and returns the entries in pop order, newest first.
        /// </summary>
        public List<IRequest> ClearUndoWithContents()
        {
            List<IRequest> requestList = new List<IRequest>();

            while (mUndoStack.Count > 0)
            {
                requestList.Add((IRequest) mUndoStack.Pop());
            }

            return requestList;
        }

        /// <summary>
        /// Replays the whole stack, newest first, until it is empty, so one call undoes every
        /// queued change rather than a single step.
        /// </summary>
        public void Undo()
        {
            while (mUndoStack.Count > 0)
            {
                IRequest request = (IRequest) mUndoStack.Pop();
                if (request == null)
                {
                    continue;
                }

                if (request.Data is ColumnChangeRequest)
                {
                    ColumnChangeRequest ccRequest = (ColumnChangeRequest) request.Data;
                    BusinessObjectFactory factory = ccRequest.Factory;
                    ArrayList ccInfoList = ccRequest.ColumnChangeInfos;
                    // Infos whose object is missing, deleted or refuses the undo are removed in
                    // place before the request is sent.
                    for (int i = 0; i < ccInfoList.Count; i++)
                    {
                        ColumnChangeInfo ccInfo = (ColumnChangeInfo) ccInfoList[i];
                        BusinessObject businessObject = ccRequest.GetBusinessObject(ccInfo);

                        if (businessObject == null ||
                            businessObject.IsDeleted ||
                            businessObject.CanUndoColumnChangeRequest(ccRequest, ccInfo) == false)
                        {
                            // Decrementing after RemoveAt keeps the next info from being skipped:
                            // with infos A, B, C and B rejected at i = 1, i drops to 0, the loop
                            // raises it to 1, and C is checked there.
                            ccInfoList.RemoveAt(i--);
                        }
                    }

                    // If every info was dropped, nothing is sent for this entry.
                    if (ccRequest.ColumnChangeInfos.Count > 0)
                    {
                        ccRequest.Factory.RequestColumnChange(request, false);
                    }
                }
                else if (request.Data is WorkRequest)
                {
                    WorkRequest workRequest = (WorkRequest) request.Data;
                    // A work undo is sent unless its target is a deleted business object; targets
                    // that are not business objects are always sent.
                    if ((workRequest.Target is BusinessObject) == false ||
                        ((BusinessObject) workRequest.Target).IsDeleted == false)
                    {
                        BusinessObjectRequestManager.SendRequestCommon(request, null, null);
                    }
                }
            }
        }

        public void ProcessCustomUndoColumnChangeRequest(Guid originatingRequestUID, Guid businessObjectUID, string columnName,
                                                         object oldValue, object newProposedValue)
        {
            if (mParentController != null)
            {
                // On the business-object thread the method queues itself on the GUI thread with
                // the same arguments and returns; the search below runs only in that second call.
                if (BusinessObjectFactory.IsBusinessObjectThread)
                {
                    GuiThreadInvoker.BeginInvoke(new ProcessCustomUndoColumnChangeRequestHandler(ProcessCustomUndoColumnChangeRequest),
                                                 new object[] {
                                                                  originatingRequestUID, businessObjectUID, columnName, oldValue, newProposedValue
                                                              });
                    return;
                }

                // Only the newest column-change entry that undoes the originating request is
                // changed; if none matches, the custom change is dropped.
                foreach (IRequest request in mUndoStack)
                {
                    if (request != null &&
                        request.Data is ColumnChangeRequest &&
                        ((ColumnChangeRequest) request.Data).UndoOfRequestUID == originatingRequestUID)
                    {
                        // If we find the request that generated this column change, then modify the list of column changes to indicate
                        // that it was really this change that was altered by the file import (or other) and not the change that
                        // we had originally initiated...
                        ((ColumnChangeRequest) request.Data).ModifyRequest(businessObjectUID, columnName, oldValue, newProposedValue);
                        return;
                    }
                }
            }
        }

        public void ProcessCustomUndoWorkRequest(Guid originatingRequestID, IRequest undoRequest)
        {
            if (mParentController != null)
            {
                if (BusinessObjectFactory.IsBusinessObjectThread)
                {
                    GuiThreadInvoker.BeginInvoke(new ProcessCustomUndoWorkRequestHandler(ProcessCustomUndoWorkRequest),
                                                 new object[] {
                                                                  originatingRequestID, undoRequest
                                                              });
                    return;
                }

                // The new undo request is pushed only if the stack already holds an entry that
                // undoes the originating request; otherwise it is discarded.
                bool found = false;
                foreach (IRequest request in mUndoStack)
                {
                    if (request != null &&
                        request.Data is IBusinessObjectRequestData && // Typically this will be a WorkRequest...
                        ((IBusinessObjectRequestData)request.Data).UndoOfRequestUID == originatingRequestID)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    // Pushing here also raises UndoQueued and applies the record-dialog dirty
                    // marking.
                    Push(undoRequest);
                }
            }
        }

        private void HandleBusinessObjectUidChanged(Job job, BusinessObjectFactory factory, Guid oldUID, Guid newUID)
        {
            // UID changes from other jobs are ignored; for this job every stored request rewrites
            // oldUID to newUID, so a later Undo addresses the renamed object.
            if (job == mParentController.Job)
            {
                foreach (IRequest request in mUndoStack)
                {
                    if (request.Data is IBusinessObjectRequestData)
                    {
                        ((IBusinessObjectRequestData) request.Data).UpdateBusinessObjectUID(oldUID, newUID);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct business objects touched by stacked requests, ordered by their
        /// factory's mUidComparer; deleted objects are included only when includeDeletedObjects is
        /// true.
        /// </summary>
        public ArrayList GetChangedBusinessObjects(bool includeDeletedObjects)
        {
            ArrayList changedObjects = new ArrayList();

            foreach (IRequest request in mUndoStack)
            {
                if (request == null)
                {
                    continue;
                }

                if (request.Data is ColumnChangeRequest)
                {
                    ColumnChangeRequest ccRequest = (ColumnChangeRequest) request.Data;
                    foreach (ColumnChangeInfo ccInfo in ccRequest.ColumnChangeInfos)
                    {
                        // Column-change objects are looked up by UID in the request's job, so any
                        // the factory no longer returns are left out.
                        BusinessObject businessObject = ccRequest.Factory.GetBusinessObject(ccRequest.Job, ccInfo.mBusinessObjectUID);
                        if (businessObject != null)
                        {
                            if (includeDeletedObjects || businessObject.IsDeleted == false)
                            {
                                // A negative result means the object is not yet present, and its
                                // complement is the insertion point, which keeps the list sorted
                                // and free of duplicates: with two entries that both sort lower,
                                // the search returns ~2 = -3, and ~(-3) = 2 appends the object.
                                int index = changedObjects.BinarySearch(businessObject, businessObject.Factory.mUidComparer);

                                if (index < 0)
                                {
                                    changedObjects.Insert(~index, businessObject);
                                }
                            }
                        }
                    }
                }
                else if (request.Data is WorkRequest)
                {
                    WorkRequest wRequest = (WorkRequest) request.Data;
                    if (wRequest.Target is BusinessObject)
                    {
                        // Work-request targets are used as stored, without a lookup.
                        BusinessObject businessObject = (BusinessObject) wRequest.Target;
                        if (includeDeletedObjects || businessObject.IsDeleted == false)
                        {
                            int index = changedObjects.BinarySearch(businessObject, businessObject.Factory.mUidComparer);

                            if (index < 0)
                            {
                                changedObjects.Insert(~index, businessObject);
                            }
                        }
                    }
                }
            }

            return changedObjects;
        }

        public override void HDDispose()
        {
            // Detaches from the UID-change event first, then from every controller and factory,
            // using the same delegate instances that were added so the removals match the
            // subscriptions.
            BusinessObjectFactory.BusinessObjectUidChanged -= HandleBusinessObjectUidChanged;
    
            foreach (IUndoableController undoableController in mUndoableControllers)
            {
                undoableController.UndoRequest -= mUndoRequestHandler;
            }

            foreach (BusinessObjectFactory factory in mFactories)
            {
                factory.UndoCustomColumnChange -= mCustomUndoColumnChangeHandler;
                factory.UndoCustomWorkRequest -= mCustomUndoWorkRequestHandler;
            }

            // Cleared after detaching so the lists no longer hold the controllers and factories.
            mUndoableControllers.Clear();
            mFactories.Clear();

            base.HDDispose();
        }
    }
}
