/*
 * Holds the state of one drag-and-drop between forms and controls: the job, source and target
 * objects, and the insert action. Assigning ParentBusinessObjects or BusinessObjects snapshots the
 * list and subscribes to the deletion event of each business object in it. If any of them is
 * deleted, the handler unsubscribes from all of them, may show an error, and sets CancelOperation.
 * Callers should check CancelOperation before completing the drop and call Dispose afterwards to
 * remove the subscriptions.
 */
using System.Collections;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	public class DragDropData
	{
		private Form mDragFromForm;
		private Form mDragToForm;
		private Control mDragFromControl;
		private Control mDragToControl;
		private Job mJob;
		private bool mIsBlock;
		private ArrayList mParentObjects;
		private ArrayList mBusinessObjects;
		/// <summary>
		/// These are snapshots taken at assignment, so unsubscribing still reaches every subscribed
		/// object if the live lists change later.
		/// </summary>
		private ArrayList mOrigParentObjects;
		private ArrayList mOrigBusinessObjects;
		private BusinessObjectFactory.InsertActionFlags mAction;
		/// <summary>
		/// One delegate instance is kept so that the handler added with += can be removed with -=.
		/// </summary>
		private BusinessObject.BusinessObjectDeletedEventHandler mDeletedHandler;
		private bool mCancelOperation;

		public DragDropData()
		{
			mDeletedHandler = new BusinessObject.BusinessObjectDeletedEventHandler(HandleObjectDeleted);
		}

		public Job Job
		{
			get
			{
				return mJob;
			}

			set
			{
				mJob = value;
			}
		}

		public Form DragFromForm
		{
			get
			{
				return mDragFromForm;
			}

			set
			{
				mDragFromForm = value;
			}
		}

		public Form DragToForm
		{
			get
			{
				return mDragToForm;
			}

			set
			{
				mDragToForm = value;
			}
		}

		public bool IsBlock
		{
			get
			{
				return mIsBlock;
			}

			set
			{
				mIsBlock = value;
			}
		}

		public ArrayList ParentBusinessObjects
		{
			get
			{
				return mParentObjects;
			}

			set
			{
				mParentObjects = value;

				if (value != null)
				{
					// ArrayList.Clone is shallow, so the snapshot holds the same object references
					// and the subscriptions apply to the real objects.
					mOrigParentObjects = (ArrayList)value.Clone();

					foreach (object obj in mOrigParentObjects)
					{
						if (obj is BusinessObject)
						{
							((BusinessObject)obj).BusinessObjectDeleted += mDeletedHandler;
						}
					}
				}
			}
		}

		public ArrayList BusinessObjects
		{
			get { return mBusinessObjects; }
			set
			{
				mBusinessObjects = value;

				if (value != null)
				{
					mOrigBusinessObjects = (ArrayList) value.Clone();

					foreach (object obj in mOrigBusinessObjects)
					{
						if (obj is BusinessObject)
						{
							((BusinessObject) obj).BusinessObjectDeleted += mDeletedHandler;
						}
					}
				}
			}
		}

		public BusinessObjectFactory.InsertActionFlags InsertAction
		{
			get
			{
				return mAction;
			}

			set
			{
				mAction = value;
			}
		}

		public Control DragFromControl
		{
			get { return mDragFromControl; }
			set	{ mDragFromControl = value; }
		}

		public Control DragToControl
		{
			get	{ return mDragToControl; }
			set	{ mDragToControl = value; }
		}
		
		public bool CancelOperation
		{
			get { return mCancelOperation; }
		}

		private void HandleObjectDeleted(BusinessObjectDeletedEventArgs e)
		{
			// Set when the deleted object is one of the parent objects, which picks the
			// destination message; otherwise the source message is used.
			bool isDestination = false;

			if (mOrigParentObjects != null)
			{
				foreach (object obj in mOrigParentObjects)
				{
					if (obj is BusinessObject)
					{
						if ((object)e.DeletedObject == obj)
						{
							isDestination = true;
						}

						((BusinessObject)obj).BusinessObjectDeleted -= mDeletedHandler;
					}
				}
			}

			if (mOrigBusinessObjects != null)
			{
				foreach (object obj in mOrigBusinessObjects)
				{
					if (obj is BusinessObject)
					{
						((BusinessObject)obj).BusinessObjectDeleted -= mDeletedHandler;
					}
				}
			}

			// Both snapshots are replaced with one empty list, so a later Dispose has nothing left
			// to unsubscribe.
			mOrigBusinessObjects = mOrigParentObjects = new ArrayList();

			// An error is shown only when IsActionActive reports that Move is not active in
			// mAction.
			if (!DragDropHelper.IsActionActive(BusinessObjectFactory.InsertActionFlags.Move, mAction))
			{
				if (isDestination)
				{
					ErrorHandler.Instance.ShowError(UIContent.DragDropDataErrorAborted, UIContent.DragDropDestinationObjectDeletedByNetworkUser, null);
				}
				else
				{
					ErrorHandler.Instance.ShowError(UIContent.DragDropDataErrorAborted, UIContent.DragDropSourceObjectDeletedByNetworkUser, null);
				}
			}

			// This is set whatever the action. With no setter, it stays true for this instance.
			mCancelOperation = true;
		}

		public void Dispose()
		{
			if (mOrigParentObjects != null)
			{
				foreach (object obj in mOrigParentObjects)
				{
					if (obj is BusinessObject)
					{
						((BusinessObject)obj).BusinessObjectDeleted -= mDeletedHandler;
					}
				}
			}

			if (mOrigBusinessObjects != null)
			{
				foreach (object obj in mOrigBusinessObjects)
				{
					if (obj is BusinessObject)
					{
						((BusinessObject)obj).BusinessObjectDeleted -= mDeletedHandler;
					}
				}
			}
		}
	}
}
