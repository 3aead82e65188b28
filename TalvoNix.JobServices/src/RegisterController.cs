using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Drives a register grid: it shows the business objects of a factory (and, in detail views,
	/// of the further factories) for a job, limited to the record's objects by a default filter
	/// (filterColumn = filterValue). It opens the selected objects in their record dialog, creates
	/// new ones (Insert key, new-item row, pick from another register), keeps read-only cells,
	/// drag and drop and cell styles, and hands the undo steps of its changes to the undo
	/// controller that owns it.
	/// </summary>
	public class RegisterController : DisposableBaseController, IUndoableController
	{
		#region Delegates

		/// <summary>
		/// Asks for the object to add when a new row is requested; null lets the controller make
		/// one through the factory.
		/// </summary>
		public delegate BusinessObject NewBusinessObjectRequestEventHandler(RegisterController sender, BusinessObjectFactory factory, ArrayList defaultParents);

		/// <summary>
		/// Lets the owner open the objects itself instead of the record dialog.
		/// </summary>
		public delegate void OpenBusinessObjectsRequestEventHandler(object sender, ArrayList businessObjects, bool isNew);

		/// <summary>
		/// Lets the owner make a cell of an object read-only.
		/// </summary>
		public delegate void BusinessObjectReadOnlyEventHandler(BusinessObject businessObject, ColumnInfo info, ref bool readOnly);

		/// <summary>
		/// Asks the currency a summary of a column is shown in.
		/// </summary>
		public delegate void SummaryItemCurrencyEventHandler(RegisterController sender, BusinessObjectFactory factory, bool isDetailView, string columnName, ref ICurrency currency);

		/// <summary>
		/// Raised before a custom column is removed from a view; the owner may cancel.
		/// </summary>
		public delegate void RemovingCustomColumnEventHandler(RegisterController sender, GridView view, BusinessObjectFactory factory, GridColumn column, CancelEventArgs e);

		#endregion

		#region Events

		public event NewBusinessObjectRequestEventHandler NewBusinessObjectRequest;

		public event OpenBusinessObjectsRequestEventHandler OpenBusinessObjectsRequest;

		public event SummaryItemCurrencyEventHandler SummaryItemCurrency;

		public event RemovingCustomColumnEventHandler RemovingCustomColumn;

		/// <summary>
		/// Raised when the user asks for a new row (Insert key); when nobody handles it the
		/// controller inserts the row itself.
		/// </summary>
		public event KeyEventHandler InsertRequested;

		/// <summary>
		/// Raised when the controller is being disposed.
		/// </summary>
		public event EventHandler Disposing;

		public event UndoRequestHandler UndoRequest;

		#endregion

		#region Fields

		private readonly Job mJob;
		private readonly Control mParentControl;
		private readonly BusinessObjectFactory[] mFactories;
		private readonly GridControlEx mGridControl;
		private readonly bool mIsReadOnly;
		private ArrayList mRecordBusinessObjects;
		private IHDObjectView mView;
		private readonly List<BusinessObjectReadOnlyEventHandler> mReadOnlyHandlers = new List<BusinessObjectReadOnlyEventHandler>();
		private readonly Dictionary<string, BusinessObjectLookUpController> mBolucs = new Dictionary<string, BusinessObjectLookUpController>();
		private DragDropHelper mDragHelper;
		private GridCellStyleController mStyleController;
		private DecimalPrecisionController mDecimalPrecisionController;
		private bool mAllowNewItemRow = true;

		/// <summary>
		/// The objects a paste goes under and the insert actions allowed for it, found when the
		/// paste command is enabled and used when it runs.
		/// </summary>
		public ArrayList mPasteBusinessObjects;

		public BusinessObjectFactory.InsertActionFlags mPasteAction;

		#endregion

		#region Constructors

		public RegisterController(Job job, Control parentControl, BusinessObjectFactory factory, GridControlEx grid)
			: this(job, parentControl, new[] { factory }, null, grid, null, false, null, null, true)
		{
		}

		public RegisterController(Job job, Control parentControl, BusinessObjectFactory factory, GridControlEx grid, ArrayList recordBusinessObjects, bool isReadOnly)
			: this(job, parentControl, new[] { factory }, null, grid, recordBusinessObjects, isReadOnly, null, null, true)
		{
		}

		public RegisterController(Job job, Control parentControl, BusinessObjectFactory factory, GridControlEx grid, ArrayList recordBusinessObjects, bool isReadOnly,
			string filterColumn, object filterValue)
			: this(job, parentControl, new[] { factory }, null, grid, recordBusinessObjects, isReadOnly, filterColumn, filterValue, true)
		{
		}

		public RegisterController(Job job, Control parentControl, BusinessObjectFactory[] factories, GridControlEx grid)
			: this(job, parentControl, factories, null, grid, null, false, null, null, true)
		{
		}

		public RegisterController(Job job, Control parentControl, BusinessObjectFactory[] factories, GridControlEx grid, ArrayList recordBusinessObjects, bool isReadOnly)
			: this(job, parentControl, factories, null, grid, recordBusinessObjects, isReadOnly, null, null, true)
		{
		}

		public RegisterController(Job job, Control parentControl, BusinessObjectFactory[] factories, GridControlEx grid, ArrayList recordBusinessObjects, bool isReadOnly,
			string filterColumn, object filterValue)
			: this(job, parentControl, factories, null, grid, recordBusinessObjects, isReadOnly, filterColumn, filterValue, true)
		{
		}

		public RegisterController(Job job, Control parentControl, BusinessObjectFactory[] factories, IRelation[] relations, GridControlEx grid, ArrayList recordBusinessObjects,
			bool isReadOnly, string filterColumn, object filterValue)
			: this(job, parentControl, factories, relations, grid, recordBusinessObjects, isReadOnly, filterColumn, filterValue, true)
		{
		}

		/// <summary>
		/// Binds the grid to the objects of the factories.
		/// </summary>
		/// <param name="job">The job the objects belong to.</param>
		/// <param name="parentControl">The window (or control) that holds the grid.</param>
		/// <param name="factories">The factory of the primary view, then those of the detail views.</param>
		/// <param name="relations">The master-detail relations of the views; null takes the factories' own.</param>
		/// <param name="grid">The grid.</param>
		/// <param name="recordBusinessObjects">The records the register belongs to (the default parents of new rows).</param>
		/// <param name="isReadOnly">True when nothing can be changed in the grid.</param>
		/// <param name="filterColumn">The column that limits the rows to the record; null shows all.</param>
		/// <param name="filterValue">The value of the filter column.</param>
		/// <param name="loadLayout">False when the owner loads the grid's saved layout itself.</param>
		public RegisterController(Job job, Control parentControl, BusinessObjectFactory[] factories, IRelation[] relations, GridControlEx grid, ArrayList recordBusinessObjects,
			bool isReadOnly, string filterColumn, object filterValue, bool loadLayout)
		{
			mJob = job;
			mParentControl = parentControl;
			mFactories = factories;
			mGridControl = grid;
			mRecordBusinessObjects = recordBusinessObjects;
			mIsReadOnly = isReadOnly;

			if (mGridControl == null)
			{
				return;
			}

			mView = CreateObjectView(job, Factory, filterColumn, filterValue, relations);
			Factory.HandleBusinessObjectViewCreated(mView);
			mGridControl.SetDataSource(mView);

			RebuildColumns(mGridControl.PrimaryView, Factory);
			for (int i = 1; i < mFactories.Length && i - 1 < mGridControl.DetailViewCount; i++)
			{
				RebuildColumns(mGridControl.GetDetailView(i - 1), mFactories[i]);
			}

			// The factory's commands act on the register's grid (TemplateJobRegisterDialog takes
			// the job factory's out again).
			HDBaseForm form = parentControl as HDBaseForm;
			if (form?.ActionManager != null)
			{
				form.ActionManager.AddActionConsumer(Factory.ActionConsumer, mGridControl.PrimaryView, this);
			}

			mDragHelper = new DragDropHelper(job, recordBusinessObjects, mFactories.Cast<object>().ToArray());
			mStyleController = new GridCellStyleController(mGridControl, mFactories.Cast<object>().ToArray());

			GridViewEx view = mGridControl.PrimaryView;
			view.OptionsBehavior.Editable = !isReadOnly;
			AllowNewItemRow = !isReadOnly;
			view.DoubleClick += HandleDoubleClick;
			view.KeyDown += HandleKeyDown;
			mGridControl.ViewLoaded += HandleViewLoaded;

			SelectionRegister register = parentControl as SelectionRegister;
			if (register != null)
			{
				register.SetGridView(view);
			}

			if (loadLayout)
			{
				LoadLayout();
			}
		}

		#endregion

		#region Properties

		public Job Job
		{
			get { return mJob; }
		}

		/// <summary>
		/// The factory of the primary view.
		/// </summary>
		public BusinessObjectFactory Factory
		{
			get { return mFactories != null && mFactories.Length > 0 ? mFactories[0] : null; }
		}

		public GridControlEx GridControl
		{
			get { return mGridControl; }
		}

		/// <summary>
		/// The list the grid shows.
		/// </summary>
		public BusinessObjectView View
		{
			get { return mView as BusinessObjectView; }
		}

		/// <summary>
		/// The window that holds the grid.
		/// </summary>
		public Form ParentForm
		{
			get { return mParentControl as Form ?? mParentControl?.FindForm(); }
		}

		/// <summary>
		/// The records the register belongs to; new rows are made under them.
		/// </summary>
		public ArrayList RecordBusinessObjects
		{
			get { return mRecordBusinessObjects; }
			set
			{
				mRecordBusinessObjects = value;
				if (mDragHelper != null)
				{
					mDragHelper.RecordBusinessObjects = value;
				}
			}
		}

		/// <summary>
		/// Whether the grid shows the row for entering a new object.
		/// </summary>
		public bool AllowNewItemRow
		{
			get { return mAllowNewItemRow; }
			set
			{
				mAllowNewItemRow = value;
				if (mGridControl != null)
				{
					mGridControl.PrimaryView.OptionsView.NewItemRowPosition = value && !mIsReadOnly ? NewItemRowPosition.Top : NewItemRowPosition.None;
				}
			}
		}

		/// <summary>
		/// While true, the rows are not validated when they are left (used during bulk changes).
		/// </summary>
		public bool IsRowValidationSuspended { get; set; }

		/// <summary>
		/// Whether a saved view of the grid was loaded (else the owner sets up its default layout).
		/// </summary>
		public bool IsSavedViewLoaded { get; private set; }

		public DragDropHelper DragHelper
		{
			get { return mDragHelper; }
		}

		public GridCellStyleController StyleController
		{
			get { return mStyleController; }
		}

		/// <summary>
		/// Formats the numeric columns of the grid.
		/// </summary>
		public DecimalPrecisionController DecimalPrecisionController
		{
			get
			{
				if (mDecimalPrecisionController == null)
				{
					mDecimalPrecisionController = (mParentControl as HDBaseForm)?.DecimalPrecisionController ?? new DecimalPrecisionController();
				}
				return mDecimalPrecisionController;
			}
		}

		/// <summary>
		/// Whether a master row whose detail view is empty is shown collapsed.
		/// </summary>
		protected virtual bool IsCollapseMasterRowForEmptyDetailView
		{
			get { return false; }
		}

		#region Custom summaries

		/// <summary>
		/// One step of a custom summary of a view showing the factory's objects: the view's
		/// summary calculator (made for it on first use) works it out.
		/// </summary>
		public static void CustomSummaryCalculate(RegisterController controller, Job job, BusinessObjectFactory factory, GridViewEx view, GridViewEx.CustomSummaryValueEventArgs e)
		{
			CustomGridSummaryCalculator calculator = view.CustomSummaryCalculator as CustomGridSummaryCalculator
				?? new CustomGridSummaryCalculator(job ?? controller?.Job, factory, view);
			calculator.Calculate(view, e);
		}

		#endregion

		#endregion

		#region View

		/// <summary>
		/// Makes the list the grid shows: the factory's objects of the job, limited by the filter,
		/// following the factory as objects are created, changed and deleted.
		/// </summary>
		public virtual IHDObjectView CreateObjectView(Job job, BusinessObjectFactory factory, string filterColumn, object filterValue, IRelation[] relations)
		{
			return new BusinessObjectView(job, factory, true, filterColumn, filterValue);
		}

		/// <summary>
		/// Limits the rows to those whose column holds the value (a business object stands for its UID).
		/// </summary>
		public void SetDefaultFilter(string filterColumn, object filterValue)
		{
			BusinessObject businessObject = filterValue as BusinessObject;
			if (mView != null)
			{
				mView.SetDefaultFilter(filterColumn, businessObject != null ? (object)businessObject.UID : filterValue);
				mView.ResetItems();
			}
		}

		/// <summary>
		/// Limits the rows as SetDefaultFilter(filterColumn, filterValue) does, and further to those
		/// that pass the filter (none when null).
		/// </summary>
		public void SetDefaultFilter(string filterColumn, object filterValue, Filter filter)
		{
			(mView as BusinessObjectView)?.SetRawFilter(filter);
			SetDefaultFilter(filterColumn, filterValue);
		}

		public void ClearDefaultFilter()
		{
			SetDefaultFilter(null, null);
		}

		/// <summary>
		/// Adds a column for every field of the factory that is shown by default and not in the
		/// view yet, with the field's editor.
		/// </summary>
		public void RebuildColumns(GridView view, BusinessObjectFactory factory)
		{
			GridViewEx viewEx = view as GridViewEx;
			if (viewEx == null || factory == null)
			{
				return;
			}

			// Bound columns of fields the list no longer has (custom columns that were removed)
			// go, unless the owner keeps them.
			if (viewEx == mGridControl.PrimaryView && mView != null)
			{
				PropertyDescriptorCollection properties = mView.GetItemProperties(null);
				foreach (GridColumn column in viewEx.Columns.OfType<GridColumn>().ToArray())
				{
					if (column.UnboundType == DevExpress.Data.UnboundColumnType.Bound && properties.Find(column.FieldName, false) == null)
					{
						RemoveCustomColumn(viewEx, factory, column);
					}
				}
			}

			foreach (ColumnInfo info in factory.ColumnInfos)
			{
				if (!info.IsVisibleByDefault || viewEx.Columns.ColumnByFieldName(info.mColumnName) != null)
				{
					continue;
				}
				GridColumn column = mGridControl.AddColumn(viewEx, info.mColumnName, info.mCaption ?? info.mColumnName, viewEx.VisibleColumns.Count,
					GetDefaultEditor(mGridControl, info), mIsReadOnly || info.IsReadOnly(mJob));
				if (info.mChildFactory != null && column.ColumnEdit is RepositoryItemLookUpEdit)
				{
					mBolucs[GetBolucKey(viewEx, factory, info.mColumnName)] = new BusinessObjectLookUpController(mJob, info.mChildFactory, viewEx, this,
						(RepositoryItemLookUpEdit)column.ColumnEdit, false);
				}
			}
			mGridControl.UpdateReadOnlyColumns();
		}

		/// <summary>
		/// The editor of a field: a look-up for a link to another factory, a check box, a date, a
		/// memo or a plain text editor.
		/// </summary>
		public static RepositoryItem GetDefaultEditor(GridControlEx grid, ColumnInfo info)
		{
			if (info.mChildFactory != null)
			{
				return new RepositoryItemLookUpEditEx();
			}
			Type type = info.mDotNetType;
			if (type == typeof(bool))
			{
				return grid.CheckEditor;
			}
			if (type == typeof(DateTime) || info.UseDateTimeEditor)
			{
				return new RepositoryItemDateEdit();
			}
			if (info.UseMemoEditor)
			{
				return new RepositoryItemMemoEdit();
			}
			return grid.TextEditor;
		}

		/// <summary>
		/// Loads the grid's saved layout (its saved view), if there is one.
		/// </summary>
		public void LoadLayout()
		{
			if (mGridControl == null || Factory == null)
			{
				return;
			}
			IsSavedViewLoaded = Utility.LoadGridLayout(Factory.TableName, Factory.TableName, mGridControl);
		}

		private void HandleViewLoaded(GridViewEx gridView)
		{
			int level = mGridControl.GetDetailViewLevel(gridView);
			if (level >= 0 && level < mFactories.Length)
			{
				RebuildColumns(gridView, mFactories[level]);
			}
		}

		#endregion

		#region Objects and selection

		/// <summary>
		/// The business object of a row, or null for a group, filter or new-item row.
		/// </summary>
		public static BusinessObject GetBusinessObjectFromRowHandle(BaseView view, int rowHandle)
		{
			ColumnView columnView = view as ColumnView;
			if (columnView == null || !GridControlEx.IsValidRow(view, rowHandle))
			{
				return null;
			}
			return columnView.GetRow(rowHandle) as BusinessObject;
		}

		/// <summary>
		/// The objects of the selected rows of the primary view (the focused row's when none is
		/// selected).
		/// </summary>
		public ArrayList GetSelectedBusinessObjects()
		{
			return GetSelectedBusinessObjects(false, true);
		}

		/// <summary>
		/// The objects of the selected rows.
		/// </summary>
		/// <param name="includeDetailViews">Also take the rows selected in the detail views.</param>
		/// <param name="focusedIfNoneSelected">Take the focused row when no row is selected.</param>
		public ArrayList GetSelectedBusinessObjects(bool includeDetailViews, bool focusedIfNoneSelected)
		{
			ArrayList result = new ArrayList();
			if (mGridControl == null)
			{
				return result;
			}

			List<GridView> views = new List<GridView> { mGridControl.PrimaryView };
			if (includeDetailViews)
			{
				for (int i = 0; i < mGridControl.DetailViewCount; i++)
				{
					views.Add(mGridControl.GetDetailView(i));
				}
			}

			foreach (GridView view in views)
			{
				foreach (int rowHandle in view.GetSelectedRows())
				{
					BusinessObject businessObject = GetBusinessObjectFromRowHandle(view, rowHandle);
					if (businessObject != null && !result.Contains(businessObject))
					{
						result.Add(businessObject);
					}
				}
			}

			if (result.Count == 0 && focusedIfNoneSelected)
			{
				BusinessObject focused = GetBusinessObjectFromRowHandle(mGridControl.PrimaryView, mGridControl.PrimaryView.FocusedRowHandle);
				if (focused != null)
				{
					result.Add(focused);
				}
			}
			return result;
		}

		public void SelectBusinessObjects(ArrayList businessObjects, bool clearSelection)
		{
			SelectBusinessObjects(businessObjects, clearSelection, false);
		}

		/// <summary>
		/// Selects the rows of the objects and focuses the first of them.
		/// </summary>
		/// <param name="businessObjects">The objects to select.</param>
		/// <param name="clearSelection">Unselect the other rows first.</param>
		/// <param name="makeVisible">Scroll the first selected row into view.</param>
		public void SelectBusinessObjects(ArrayList businessObjects, bool clearSelection, bool makeVisible)
		{
			if (mGridControl == null || businessObjects == null)
			{
				return;
			}

			GridViewEx view = mGridControl.PrimaryView;
			if (clearSelection)
			{
				view.ClearSelection();
			}

			int firstHandle = DevExpress.XtraGrid.GridControl.InvalidRowHandle;
			for (int rowHandle = 0; rowHandle < view.DataRowCount; rowHandle++)
			{
				if (businessObjects.Contains(view.GetRow(rowHandle)))
				{
					view.SelectRow(rowHandle);
					if (firstHandle == DevExpress.XtraGrid.GridControl.InvalidRowHandle)
					{
						firstHandle = rowHandle;
					}
				}
			}

			if (firstHandle != DevExpress.XtraGrid.GridControl.InvalidRowHandle)
			{
				view.FocusedRowHandle = firstHandle;
				if (makeVisible)
				{
					view.MakeRowVisible(firstHandle);
				}
			}
		}

		/// <summary>
		/// Opens the objects in their record dialog, stepping through this register.
		/// </summary>
		public void OpenBusinessObjects(ArrayList businessObjects)
		{
			OpenBusinessObjectsShort(businessObjects, false);
		}

		/// <summary>
		/// Opens the objects (each stands for the object its record dialog shows, and one that
		/// shows none is left out): the owner may open them itself (OpenBusinessObjectsRequest),
		/// else their record dialog is shown.
		/// </summary>
		public void OpenBusinessObjectsShort(ArrayList businessObjects, bool isNew)
		{
			ArrayList recordObjects = new ArrayList();
			foreach (BusinessObject businessObject in businessObjects.OfType<BusinessObject>())
			{
				BusinessObject recordObject = businessObject.GetRecordDialogBusinessObject();
				if (recordObject != null && !recordObjects.Contains(recordObject))
				{
					recordObjects.Add(recordObject);
				}
			}
			if (recordObjects.Count == 0)
			{
				return;
			}

			if (OpenBusinessObjectsRequest != null)
			{
				OpenBusinessObjectsRequest(this, recordObjects, isNew);
				return;
			}

			BusinessObject first = (BusinessObject)recordObjects[0];
			Type dialogType = first.GetRecordDialogType();
			if (dialogType == null)
			{
				return;
			}
			DialogManager.Instance.ShowRecordDialog(first.JobAttachedTo ?? mJob, recordObjects, new GridNavigator(this, dialogType), isNew, false);
		}

		/// <summary>
		/// Makes a new object (under the record's objects) and opens it.
		/// </summary>
		public void CreateNewBusinessObjectAndOpen()
		{
			List<BusinessObject> created = InsertNewObjects(Factory);
			if (created != null && created.Count > 0)
			{
				OpenBusinessObjectsShort(new ArrayList(created), true);
			}
		}

		/// <summary>
		/// Runs a command of the register's factories (for example "Insert" or
		/// "InsertResource") on the register's selection, as if chosen in the grid.
		/// </summary>
		public void DoAction(string actionIdentifier)
		{
			foreach (BusinessObjectFactory factory in mFactories.Distinct())
			{
				IActionConsumer consumer = factory.ActionConsumer;
				Action action = consumer == null ? null : ActionRepository.Instance.GetAction(consumer, actionIdentifier);
				if (action == null)
				{
					continue;
				}

				BusinessObjectActionEventArgs arguments = new BusinessObjectActionEventArgs(action, ParentForm as HDBaseForm, null, InterfaceFlags.Grid, mJob,
					mGridControl.PrimaryView, this, GetSelectedBusinessObjects(true, true), new ArrayList());
				if (consumer.IsActionEnabled(action, arguments) && consumer.IsActionVisible(action, arguments))
				{
					action.Do(consumer, new object[] { action, arguments });
				}
				return;
			}
		}

		private void RequestInsert(KeyEventArgs e)
		{
			if (mIsReadOnly)
			{
				return;
			}
			if (InsertRequested != null)
			{
				InsertRequested(this, e);
				if (e.Handled)
				{
					return;
				}
			}
			List<BusinessObject> created = InsertNewObjects(Factory);
			if (created != null && created.Count > 0)
			{
				SelectBusinessObjects(new ArrayList(created), true, true);
			}
		}

		/// <summary>
		/// Makes a new object of the factory under the record's objects (or asks the owner for
		/// it) and records the undo step.
		/// </summary>
		private List<BusinessObject> InsertNewObjects(BusinessObjectFactory factory)
		{
			ArrayList defaultParents = mRecordBusinessObjects ?? new ArrayList();
			List<BusinessObject> created;
			if (NewBusinessObjectRequest != null)
			{
				BusinessObject requested = NewBusinessObjectRequest(this, factory, defaultParents);
				if (requested == null)
				{
					return null;
				}
				created = new List<BusinessObject> { requested };
			}
			else
			{
				created = factory.InsertNewObjects(mJob, defaultParents);
			}

			if (created != null && created.Count > 0)
			{
				ArrayList inserted = new ArrayList(created);
				PrepareUndoInsertionRequest(inserted, "Undo creation of " + created[0]);
				HandleBusinessObjectsInserted(inserted);
			}
			return created;
		}

		/// <summary>
		/// Called after new objects were added through the register.
		/// </summary>
		protected virtual void HandleBusinessObjectsInserted(ArrayList insertedObjects)
		{
		}

		private void DeleteSelectedBusinessObjects()
		{
			if (mIsReadOnly)
			{
				return;
			}
			ArrayList selected = GetSelectedBusinessObjects(false, true);
			if (selected.Count > 0)
			{
				DeleteBusinessObjects(selected, true);
			}
		}

		/// <summary>
		/// Deletes the objects (each through its factory), recording the undo step when asked.
		/// </summary>
		/// <returns>False when an object could not be deleted (the user was told why).</returns>
		public bool DeleteBusinessObjects(ArrayList businessObjects, bool createUndoRequest)
		{
			try
			{
				foreach (IGrouping<BusinessObjectFactory, BusinessObject> group in businessObjects.OfType<BusinessObject>().GroupBy(x => x.Factory))
				{
					IRequest undoRequest = group.Key.RequestDeleteBusinessObjects(mJob, new ArrayList(group.ToList()), createUndoRequest);
					HandleUndoRequest(undoRequest);
				}
				return true;
			}
			catch (BusinessObjectDeleteException x)
			{
				if (!x.IsSilent)
				{
					ErrorHandler.Instance.ShowError(UIContent.BusinessObjectErrorCannotDelete, x.Message, x.DetailedMessage);
				}
				return false;
			}
		}

		/// <summary>
		/// Whether the objects can be opened in a record dialog: each stands for an object that
		/// has one.
		/// </summary>
		/// <param name="businessObjects">The objects to open.</param>
		/// <param name="failedReadLockObjects">The objects that cannot be opened.</param>
		public static bool CanOpenBusinessObjects(ArrayList businessObjects, out ArrayList failedReadLockObjects)
		{
			failedReadLockObjects = new ArrayList();
			if (businessObjects == null)
			{
				return false;
			}
			foreach (object item in businessObjects)
			{
				BusinessObject recordObject = (item as BusinessObject)?.GetRecordDialogBusinessObject();
				if (recordObject == null || !recordObject.CanBeDisplayedInRecord)
				{
					failedReadLockObjects.Add(item);
				}
			}
			return businessObjects.Count > 0 && failedReadLockObjects.Count == 0;
		}

		/// <summary>
		/// Opens the register of another factory to pick rows, and adds one new object of this
		/// view's factory for each row picked, linked to it.
		/// </summary>
		public void ShowPickRegister(Job job, BusinessObjectFactory pickFactory, GridView view, bool allowMultiSelect, bool parentsFromSelection)
		{
			ShowPickRegister(job, pickFactory, view, allowMultiSelect, parentsFromSelection, null, null);
		}

		/// <param name="job">The job to pick from.</param>
		/// <param name="pickFactory">The factory whose register is shown.</param>
		/// <param name="view">The view the new rows go into.</param>
		/// <param name="allowMultiSelect">Whether several rows may be picked.</param>
		/// <param name="parentsFromSelection">New objects go under selectedObjects rather than the record's objects.</param>
		/// <param name="selectedObjects">The objects selected where the pick was asked for.</param>
		/// <param name="filter">Limits the rows to pick from.</param>
		public void ShowPickRegister(Job job, BusinessObjectFactory pickFactory, GridView view, bool allowMultiSelect, bool parentsFromSelection,
			ArrayList selectedObjects, Filter filter)
		{
			BusinessObjectFactory factory = GetFactory(view);
			ColumnInfo linkColumn = factory?.ColumnInfos.FirstOrDefault(x => x.mChildFactory == pickFactory);
			if (linkColumn == null)
			{
				return;
			}

			SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(job, pickFactory, allowMultiSelect, ParentForm, filter);
			if (register == null || register.Cancelled)
			{
				return;
			}

			ArrayList defaultParents = parentsFromSelection && selectedObjects != null ? selectedObjects : (mRecordBusinessObjects ?? new ArrayList());
			ArrayList inserted = new ArrayList();
			foreach (BusinessObject picked in register.SelectedRows.OfType<BusinessObject>())
			{
				List<BusinessObject> created = factory.InsertNewObjects(mJob, defaultParents, linkColumn.mColumnName, picked.UID);
				if (created != null)
				{
					inserted.AddRange(created);
				}
			}

			if (inserted.Count > 0)
			{
				PrepareUndoInsertionRequest(inserted, "Undo creation of " + inserted[0]);
				HandleBusinessObjectsInserted(inserted);
				SelectBusinessObjects(inserted, true, true);
			}
		}

		/// <summary>
		/// The factory of a view: the primary view's, or that of the detail level.
		/// </summary>
		private BusinessObjectFactory GetFactory(BaseView view)
		{
			if (mGridControl == null || view == null)
			{
				return Factory;
			}
			int level = mGridControl.GetDetailViewLevel(view);
			return level >= 0 && level < mFactories.Length ? mFactories[level] : Factory;
		}

		#endregion

		#region Columns

		public void AddBusinessObjectReadOnlyHandler(BusinessObjectReadOnlyEventHandler handler)
		{
			mReadOnlyHandlers.Add(handler);
		}

		public void RemoveBusinessObjectReadOnlyHandler(BusinessObjectReadOnlyEventHandler handler)
		{
			mReadOnlyHandlers.Remove(handler);
		}

		/// <summary>
		/// Whether the cell of the object in the column cannot be changed: the register is
		/// read-only, the object says so, or an owner's handler says so.
		/// </summary>
		public bool GetIsColumnReadOnly(BusinessObject businessObject, string fieldName)
		{
			if (mIsReadOnly)
			{
				return true;
			}
			if (businessObject == null)
			{
				return false;
			}

			bool readOnly = businessObject.IsColumnReadOnly(fieldName, InputSource.Normal);
			ColumnInfo info = businessObject.Factory.GetColumnInfo(fieldName);
			foreach (BusinessObjectReadOnlyEventHandler handler in mReadOnlyHandlers.ToArray())
			{
				handler(businessObject, info, ref readOnly);
			}
			return readOnly;
		}

		/// <summary>
		/// Changes a cell of an object, recording the undo step.
		/// </summary>
		public void SetColumnValue(BusinessObject businessObject, ColumnInfo column, object value)
		{
			bool handled;
			IRequest undoRequest = businessObject.Factory.ProcessDataColumnEvent(new ArrayList { businessObject }, column.mColumnName, value,
				InputSource.Normal, out handled);
			HandleUndoRequest(undoRequest);
		}

		/// <summary>
		/// The look-up controller of a link column of a view.
		/// </summary>
		public BusinessObjectLookUpController GetBoluc(GridView view, BusinessObjectFactory factory, string columnName)
		{
			BusinessObjectLookUpController boluc;
			return mBolucs.TryGetValue(GetBolucKey(view, factory, columnName), out boluc) ? boluc : null;
		}

		public BusinessObjectLookUpController GetBoluc(GridView view, ColumnInfo column)
		{
			return GetBoluc(view, column.Factory, column.mColumnName);
		}

		private static string GetBolucKey(BaseView view, BusinessObjectFactory factory, string columnName)
		{
			return (view == null ? string.Empty : view.GetHashCode().ToString()) + "|" + (factory == null ? string.Empty : factory.TableName) + "|" + columnName;
		}

		/// <summary>
		/// Removes a custom column from a view unless the owner cancels.
		/// </summary>
		protected bool RemoveCustomColumn(GridView view, BusinessObjectFactory factory, GridColumn column)
		{
			CancelEventArgs e = new CancelEventArgs();
			RemovingCustomColumn?.Invoke(this, view, factory, column, e);
			if (!e.Cancel)
			{
				view.Columns.Remove(column);
			}
			return !e.Cancel;
		}

		#endregion

		#region Undo

		/// <summary>
		/// Hands an undo step to the undo controller this register belongs to.
		/// </summary>
		public void HandleUndoRequest(IRequest request)
		{
			if (request != null)
			{
				UndoRequest?.Invoke(request);
			}
		}

		/// <summary>
		/// Records the undo step of an insertion: deleting the inserted objects again.
		/// </summary>
		public void PrepareUndoInsertionRequest(ArrayList insertedObjects, string taskName)
		{
			foreach (IGrouping<BusinessObjectFactory, BusinessObject> group in insertedObjects.OfType<BusinessObject>().GroupBy(x => x.Factory))
			{
				BusinessObjectFactory factory = group.Key;
				IRequest undoRequest = BusinessObjectRequestManager.CreateWorkRequest(new[] { mJob }, null, factory, "DeleteBusinessObjects", false, true,
					factory.IsLocalOnly, false, taskName, mJob, new ArrayList(group.ToList()));
				HandleUndoRequest(undoRequest);
			}
		}

		#endregion

		#region Grid events

		private void HandleDoubleClick(object sender, EventArgs e)
		{
			SelectionRegister register = mParentControl as SelectionRegister;
			if (register != null && register.IsSelectionModeActive)
			{
				return;
			}
			GridView view = (GridView)sender;
			BusinessObject businessObject = GetBusinessObjectFromRowHandle(view, view.FocusedRowHandle);
			if (businessObject != null)
			{
				OpenBusinessObjects(new ArrayList { businessObject });
			}
		}

		private void HandleKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Insert && !e.Control && !e.Shift && !e.Alt)
			{
				RequestInsert(e);
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Delete && !mIsReadOnly && ((GridView)sender).ActiveEditor == null)
			{
				DeleteSelectedBusinessObjects();
				e.Handled = true;
			}
		}

		#endregion

		#region Disposal

		public override void HDDispose()
		{
			if (IsHDDisposed)
			{
				return;
			}
			Disposing?.Invoke(this, EventArgs.Empty);

			if (mGridControl != null)
			{
				mGridControl.PrimaryView.DoubleClick -= HandleDoubleClick;
				mGridControl.PrimaryView.KeyDown -= HandleKeyDown;
				mGridControl.ViewLoaded -= HandleViewLoaded;
			}
			foreach (BusinessObjectLookUpController boluc in mBolucs.Values)
			{
				boluc.HDDispose();
			}
			mBolucs.Clear();
			if (mView != null)
			{
				mView.Dispose();
				mView = null;
			}
			base.HDDispose();
		}

		#endregion
	}
}
