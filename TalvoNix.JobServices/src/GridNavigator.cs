/*
 * Moves a record dialog backwards and forwards through the rows of a register's primary grid view.
 * NavigateTo walks row handles one step at a time from the given object's row. It skips rows whose
 * object gives no record-dialog object, fails the callback's check, or opens a different dialog
 * type. The Is...Exists methods only probe, while Move... also selects and focuses the row found.
 * mOK drops to false when the register controller is disposing or a grid call throws; after that
 * GetRowHandle yields no further rows. RefreshRequired is raised on view updates and on controller
 * disposal.
 */
using System;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	public class GridNavigator : DisposableBaseController, INavigator
	{
		[NonDisposable(SetToNull = true)]
		private RegisterController mRegisterController;

		private GridViewEx mGridView;
		/// <summary>
		/// Guards NavigateTo against re-entry, so a nested call returns null. It is not reset when
		/// an exception is caught, so it then stays true along with mOK being false.
		/// </summary>
		private bool mUpdating;
		private bool mOK;
		private Type mDialogType;

		public event EventHandler RefreshRequired;

		public GridNavigator(RegisterController registerController, Type dialogType)
		{
			mRegisterController = registerController;
			mGridView = registerController.GridControl.PrimaryView as GridViewEx;
			mUpdating = false;
			mOK = true;
			mDialogType = dialogType;

			if (mRegisterController.View != null)
			{
				mRegisterController.View.BusinessObjectViewUpdated += new BusinessObjectViewUpdatedHandler(HandleBusinessObjectViewUpdated);
			}
			mRegisterController.Disposing += new EventHandler(HandleRegisterControllerDisposing);
		}

		private void HandleRegisterControllerDisposing(object sender, EventArgs e)
		{
			mOK = false;
			RaiseRefreshRequired();
		}

		public override void HDDispose()
		{
			if (mRegisterController != null && mRegisterController.View != null)
			{
				mRegisterController.View.BusinessObjectViewUpdated -= new BusinessObjectViewUpdatedHandler(HandleBusinessObjectViewUpdated);
			}
			// The handler is detached only while the controller is neither disposed nor disposing.
			if (mRegisterController != null && !mRegisterController.IsHDDisposed && !mRegisterController.IsHDDisposing)
			{
				mRegisterController.Disposing -= new EventHandler(HandleRegisterControllerDisposing);
			}
			base.HDDispose();
		}

		public bool IsOK
		{
			get
			{
				return mOK;
			}
		}

		/// <summary>
		/// Moves the selection from the first selected row to bo's row. It returns false when bo's
		/// handle is negative.
		/// </summary>
		public bool SelectBusinessObject(BusinessObject bo)
		{
			int selectedHandle = GetSelectedRowHandle();
			int unSelectedHandle = GetRowHandleFromBusinessObject(bo);

			return SelectRow(selectedHandle, unSelectedHandle, false);
		}

		public bool IsPreviousExists(BusinessObject bo, INavigatorCallback callback)
		{
			return NavigateTo(bo, callback, false, false) != null;
		}

		public bool IsNextExists(BusinessObject bo, INavigatorCallback callback)
		{
			return NavigateTo(bo, callback, true, false) != null;
		}

		public BusinessObject MovePrevious(BusinessObject bo, INavigatorCallback callback)
		{
			return NavigateTo(bo, callback, false, true);
		}

		public BusinessObject MoveNext(BusinessObject bo, INavigatorCallback callback)
		{
			return NavigateTo(bo, callback, true, true);
		}

		private BusinessObject NavigateTo(BusinessObject bo, INavigatorCallback callback, bool next, bool select)
		{
			BusinessObject newBO = null;
			try
			{
				if (!mUpdating)
				{
					mUpdating = true;

					// An object from another factory is replaced by the register's object that
					// owns it. The lookup uses the first column that is both owner and unique for
					// that factory and searches by bo's UID.
					if (bo.Factory != mRegisterController.Factory)
					{
						foreach (ColumnInfo ci in mRegisterController.Factory.ColumnInfos)
						{
							if (ci.Factory == bo.Factory && ci.IsOwner && ci.IsUniqueField)
							{
								bo = mRegisterController.Factory.GetBusinessObject(bo.JobAttachedTo, ci.mColumnName, bo.UID);
								break;
							}
						}
					}

					int selectedHandle = GetRowHandleFromBusinessObject(bo);

					// A negative handle ends the walk, because GetRowHandle returns int.MinValue
					// past the grid's edge or after a failure. For example, going next from row 4
					// tries rows 5, 6 and onward until one passes.
					int rowHandle = GetRowHandle(selectedHandle, next);
					while (newBO == null && rowHandle >= 0)
					{
						newBO = RegisterController.GetBusinessObjectFromRowHandle(mGridView, rowHandle);
						if (newBO != null)
						{
							newBO = newBO.GetRecordDialogBusinessObject();
							if (newBO != null)
							{
								// Object.Equals also copes with a null dialog type on either side.
								if (!callback.IsValidBusinessObject(newBO) || !Object.Equals(newBO.GetRecordDialogType(), mDialogType))
								{
									newBO = null;
								}
								else if (select)
								{
									// Selection moves to the accepted row. Because newBO is now
									// non-null, the loop stops, so at most one row is selected per
									// call.
									SelectRow(selectedHandle, rowHandle, true);
									selectedHandle = rowHandle;
								}
							}
						}
						rowHandle = GetRowHandle(rowHandle, next);
					}

					mUpdating = false;
				}
			}
			catch
			{
				mOK = false;
			}

			return newBO;
		}

		private bool SelectRow(int currentRowHandle, int newRowHandle, bool forceVisible)
		{
			if (newRowHandle >= 0)
			{
				//Implementation of SelectRow will automatically move FocusedRowHandle to last selected row
				//We need to overwrite it
				if (mGridView.OptionsSelection.MultiSelect)
				{
					if (currentRowHandle >= 0)
					{
						mGridView.UnselectRow(currentRowHandle);
					}
					mGridView.SelectRow(newRowHandle);
				}
				mGridView.FocusedRowHandle = newRowHandle;

				if (forceVisible)
				{
					mGridView.MakeRowVisible(newRowHandle, true);
				}
				return true;
			}
			return false;
		}

		private int GetRowHandleFromBusinessObject(BusinessObject bo)
		{
			return mRegisterController.GridControl.GetRowHandleByKey(mGridView, bo);
		}

		private int GetRowHandle(bool next)
		{
			return GetRowHandle(GetSelectedRowHandle(), next);
		}

		private int GetRowHandle(int currentRowHandle, bool next)
		{
			// The result stays int.MinValue when mOK is false, when the neighbouring handle is not
			// a valid row, or when the check throws.
			int rowHandle = int.MinValue;
			try
			{
				if (mOK)
				{
					rowHandle = next ? currentRowHandle + 1 : currentRowHandle - 1;
					if (!GridControlEx.IsValidRow(mGridView, rowHandle))
					{
						rowHandle = int.MinValue;
					}
				}
			}
			catch
			{
				mOK = false;
			}

			return rowHandle;
		}

		private int GetSelectedRowHandle()
		{
			// Only the first selected row counts. With no selection the result is int.MinValue,
			// which SelectRow treats as nothing to unselect.
			int[] selectedRows = mGridView.GetSelectedRows();
			if (selectedRows == null || selectedRows.Length == 0)
			{
				return int.MinValue;
			}

			return selectedRows[0];
		}

		private void HandleBusinessObjectViewUpdated(IHDObjectView view)
		{
			RaiseRefreshRequired();
		}

		private void RaiseRefreshRequired()
		{
			if (RefreshRequired != null)
			{
				RefreshRequired.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
