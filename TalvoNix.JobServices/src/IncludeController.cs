/*
 * Shows a grid of one job's business objects with an Include check box per row and keeps a list of
 * the UIDs the user has checked. The constructor sets up the source-job picker, builds the grid
 * columns, fills the rows through RefreshData, and then hooks the grid events. Check-box edits,
 * the include-all toggle and source-job changes all update the shared UID list and raise
 * SelectionChanged. In single-select mode a newly checked row is made the only checked row by a
 * deferred call. Jobs that get loaded while picking a source job are recorded and closed on
 * disposal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Reflection;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;

using TalvoNix;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using static TalvoNix.DataAccess.Condition;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.CommonStrings;

namespace TalvoNix.JobServices
{
	#region IncludeController : DisposableBaseController

	public class IncludeController : DisposableBaseController
	{
		#region Data

		/// <summary>
		/// Included UIDs. In multi-select mode the list is kept in ascending order so that Include
		/// can use BinarySearch on it.
		/// </summary>
		private List<Guid> mIncludedUids = new List<Guid>();

		private IIncludeControl mIncludeControl;
		private DecimalPrecisionController mDpController;

		protected Job mJob;
		protected BusinessObjectFactory mFactory;

		private Control mParentControl;
		private Form mParentForm;
		private string mSavedViewPrefix;
		private ColumnInfo[] mExtraColumns;
		private DataTable mTable;
		private GridCellStyleController mStyleController;

		private Job mSelectedJob;
		private bool mIsMultiSelect;
		private List<Job> mJobsToClose = new List<Job>();
		private Filter mRowFilter;

		private object mLock = new object();
		/// <summary>
		/// Set while an UncheckAllExcept call is queued, so that several quick checks queue only
		/// one call. UncheckAllExcept always clears it.
		/// </summary>
		private bool mIsExcludeAllInvoked;

		#endregion

		#region Public Events

		#region SelectionChanged

		/// <summary>
		/// Raised when the set of included items changes.
		/// </summary>
		public event EventHandler SelectionChanged;

		#endregion						

		#region IsObjectVisible

		/// <summary>
		/// Allows clients to determine if BusinessObject should be loaded into the cotnrol. This can be used to
		/// filter the initially loaded items (such as Submittals with invalid status)
		/// </summary>
		public event IsObjectVisibleHandler IsObjectVisible;

		#endregion

		#endregion

		#region Properties

		public Job SelectedJob { get { return mSelectedJob; } set { mSelectedJob = value; } }

		/// <summary>
		/// Returns the live list, not a copy. The lock covers only reading the reference.
		/// </summary>
		public List<Guid> IncludedUids
		{
			get
			{
				lock (mLock)
				{
					return mIncludedUids;
				}
			}
		}

		/// <summary>
		/// Adds or removes a UID in the shared list under the lock.
		/// </summary>
		private void Include(Guid uid, bool include)
		{
			lock (mLock)
			{
				if (mIsMultiSelect)
				{
					// A miss returns the bitwise complement of the insertion point, so ~exists
					// keeps the list sorted. For example, with [a, c], including b returns -2, and
					// ~(-2) = 1 puts b between them.
					int exists = mIncludedUids.BinarySearch(uid);
					if (include && exists < 0)
						mIncludedUids.Insert(~exists, uid);
					else if (!include && exists >= 0)
						mIncludedUids.RemoveAt(exists);
				}
				else
				{
					// In single-select mode, checking a row replaces the sole entry (or adds it
					// when the list is empty), and unchecking any row clears the list.
					if (include)
					{
						if (mIncludedUids.Count == 1)
							mIncludedUids[0] = uid;
						else
							mIncludedUids.Add(uid);
					}
					else
						mIncludedUids.Clear();
				}
			}
		}

		public List<BusinessObject> IncludedBusinessObjects
		{
			get
			{
				List<BusinessObject> bos = new List<BusinessObject>();
				// Resolves each UID against the current source job. UIDs with no matching object
				// are dropped, so the result can be shorter than IncludedUids.
				if ((IncludedUids != null) && (SelectedJob != null) && (SelectedJob.IsLoaded))
				{
					foreach (Guid uid in IncludedUids)
					{
						BusinessObject bo = mFactory.GetBusinessObject(SelectedJob, uid);
						if (bo != null)
							bos.Add(bo);
					}
				}
				return bos;
			}
		}

		#endregion

		#region Construction

		public IncludeController(Control parent, IIncludeControl control, Job job, BusinessObjectFactory factory, bool showJobSelector, bool includeAll, bool isMultiSelect, string savedViewPrefix)
			: this(parent, control, job, factory, showJobSelector, includeAll, isMultiSelect, savedViewPrefix, null)
		{ }

		public IncludeController(Control parent, IIncludeControl control, Job job, BusinessObjectFactory factory, bool showJobSelector, bool includeAll, bool isMultiSelect, string savedViewPrefix, string[] extraColumnNames)
			: this(parent, control, job, factory, showJobSelector, includeAll, isMultiSelect, savedViewPrefix, extraColumnNames, null, null)
		{ }

		/// <summary>
		/// The two shorter constructors forward here with null extra columns, row filter and
		/// initial UIDs. Order matters: the precision controller must exist before SetupGridColumns
		/// registers columns with it, and initial UIDs must be added before RefreshData, which
		/// reads them as the prior selection.
		/// </summary>
		public IncludeController(
			Control parent,
			IIncludeControl control,
			Job job,
			BusinessObjectFactory factory,
			bool showJobSelector,
			bool includeAll,
			bool isMultiSelect,
			string savedViewPrefix,
			string[] extraColumnNames,
			Filter rowFilter,
			List<Guid> initialIncludedUIDs)
		{
			mParentControl = parent;
			mParentForm = parent.FindForm();
			mIncludeControl = control;

			mJob = job;
			mFactory = factory;
			mIsMultiSelect = isMultiSelect;

			mRowFilter = rowFilter;

			mSavedViewPrefix = savedViewPrefix ?? string.Empty;

			if (extraColumnNames != null)
			{
				List<ColumnInfo> infos = new List<ColumnInfo>();
				foreach (string name in extraColumnNames)
				{
					ColumnInfo info = mFactory.GetColumnInfo(name);
					// Extra columns are kept only if they are not already human-readable and are
					// not foreign keys. They become hidden-from-the-factory table columns filled
					// in CreateRow.
					if ((info != null) && (!info.IsHumanReadable) && (info.Factory == null))
						infos.Add(info);
				}
				if (infos.Count > 0)
					mExtraColumns = infos.ToArray();
			}

			// Select-all makes no sense when only one row can be checked, so includeAll is forced
			// off.
			if (isMultiSelect == false)
				includeAll = false;

			// Without the job selector, the source job is fixed to the controller's own job. With
			// it, no job is selected until the user picks one.
			if (!showJobSelector)
			{
				mIncludeControl.HideSourceJob();
				mSelectedJob = mJob;
			}
			else
			{
				SetupJobLookUpEdit(mIncludeControl.LookUpSelector.Properties, new EventHandler(HandleJobEditValueChanged));
			}

			// Register with saved view manager
			if (mIncludeControl.GridControl.AllowSavedViews)
			{
				// Register dialogs save the layout when they close; other parents save it when
				// they become hidden. Both paths go through HandleParentVisibleChanged.
				if (mParentForm is IRegisterDialog)
					mParentForm.Closed += new EventHandler(HandleParentVisibleChanged);
				else
					mParentControl.VisibleChanged += new EventHandler(HandleParentVisibleChanged);
				mIncludeControl.GridControl.SavedViewManager.Init(mSavedViewPrefix + mFactory.TableName, mIncludeControl.GridControl, false, null, true);
			}

			mDpController = new DecimalPrecisionController();
			// Create the columns needed for the grid
			SetupGridColumns();

			if (initialIncludedUIDs != null)
				IncludedUids.AddRange(initialIncludedUIDs);

			// Fill the grid with data
			RefreshData(includeAll);

			// Makes every column except Include read-only through HandleCustomDisplayStyle.
			if (mStyleController == null)
			{
				mStyleController = new GridCellStyleController(mIncludeControl.GridControl);
				mStyleController.CustomDisplayStyle += new GridCellStyleController.CustomDisplayStyleHandler(HandleCustomDisplayStyle);
			}

			string columnName = mFactory.DefaultSearchColumnName;
			if ((columnName != null) && (mIncludeControl.GridControl.PrimaryView.Columns.ColumnByFieldName(columnName) == null))
			{
				if (mFactory.GetColumnInfo(columnName).Factory != null)
					columnName += "-D";
			}

			mIncludeControl.GridControl.ViewLoaded +=new GridControlEx.ViewLoadedHandler(HandleSavedViewLoaded);

			// Only multi-select mode offers the include-all toggle.
			if (mIsMultiSelect)
				mIncludeControl.ToggleIncludeAll += new EventHandler(HandleToggleIncludeAll);
			else
				mIncludeControl.HideToggleAll();

			mIncludeControl.GridControl.PrimaryView.CellValueChanging += new CellValueChangedEventHandler(HandleGridCellValueChanging);

			if (mFactory.IsCurrencyAware)
				mIncludeControl.GridControl.PrimaryView.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(HandleCustomColumnDisplayText);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// For double cells in columns the factory treats as currency, reformats the text with the
		/// row object's displayed currency and the column's precision and format. Otherwise the
		/// grid's own text stays.
		/// </summary>
		void HandleCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			GridViewEx grid = (GridViewEx)sender;
			if ((e.Column != null) && (e.Value is double))
			{
				int rowHandle = ((GridView)grid).GetRowHandle(e.ListSourceRowIndex);
				BusinessObject bo = GetBusinessObjectFromRowHandle(grid, rowHandle);
				if (bo != null)
				{
					ColumnInfo info = mFactory.GetColumnInfo(e.Column.FieldName);
					if (bo.Factory.IsCurrencyFormatColumn(info))
					{
						ICurrency currency = bo.GetDisplayedCurrency(info.mColumnName);
						if (currency != null)
							e.DisplayText = DecimalPrecisionController.FormatValue(info.DecimalPrecision, info.FieldFormat, currency, e.Value);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no source job is selected, the handle is not a valid data row, or the
		/// object is deleted.
		/// </summary>
		private BusinessObject GetBusinessObjectFromRowHandle(DevExpress.XtraGrid.Views.Grid.GridView view, int rowHandle)
		{
			BusinessObject result = null;
			if ((SelectedJob != null) && (GridControlEx.IsValidRow(view, rowHandle)))
			{
				System.Data.DataRowView row = view.GetRow(rowHandle) as System.Data.DataRowView;
				if (row != null)
					result = mFactory.GetBusinessObject(SelectedJob, (Guid)row["UID"]);
				if ((result != null) && (result.IsDeleted))
					result = null;
			}
			return result;
		}

		/// <summary>
		/// Runs while the Include check box is being edited, so the UID list changes before the
		/// grid commits the value.
		/// </summary>
		private void HandleGridCellValueChanging(object sender, CellValueChangedEventArgs e)
		{
			if (e.Column.FieldName == "Include")
			{
				GridViewEx view = (GridViewEx)sender;

				// Any value other than boxed true, including null, counts as unchecked.
				bool include = true.Equals(e.Value);
				Guid uid = (Guid)view.GetRowCellValue(e.RowHandle, view.Columns.ColumnByFieldName("UID"));

				Include(uid, include);

				// SelectionChanged is raised later through BeginInvoke, not inside the edit. A
				// single-select check instead queues UncheckAllExcept, which raises the event
				// itself after clearing the other rows.
				if ((include == false) || (mIsMultiSelect))
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(RaiseSelectionChanged));
				else if (!mIsExcludeAllInvoked)
				{
					GuiThreadInvoker.BeginInvoke(new GuidDelegate(UncheckAllExcept), uid);
					mIsExcludeAllInvoked = true;
				}
			}
		}

		#endregion

		#region HDDispose

		/// <summary>
		/// Closes each job loaded while picking a source job that is still loaded and not deleted.
		/// A failure on one job does not stop the others.
		/// </summary>
		public override void HDDispose()
		{
			foreach (Job jobToClose in mJobsToClose)
			{
				try
				{
					if ((!jobToClose.IsDeleted) && (jobToClose.IsLoaded))
						jobToClose.Close();
				}
				catch
				{
					// Ignore close errors
				}
			}

			base.HDDispose();
		}

		#endregion

		#region Set up grid

		/// <summary>
		/// Reuses columns already in the view, for example after a saved view is restored, and adds
		/// the ones that are missing. Called again from HandleSavedViewLoaded.
		/// </summary>
		private void SetupGridColumns()
		{
			GridControlEx grid = mIncludeControl.GridControl;

			// Checkbox column
			bool hasColumns = (grid.PrimaryView.Columns.Count == 0);
			int sortIndex = 0;
			// hasColumns is true when the view started with no columns. Only then are fixed
			// positions and default sorting applied, so a restored layout keeps its own.
			GridColumn includeCol = grid.PrimaryView.Columns.ColumnByFieldName("Include");
			if (includeCol == null)
				includeCol = grid.AddColumn(grid.PrimaryView, "Include", UIContent.ColumnCaptionInclude, grid.CheckEditor);
			else
			{
				includeCol.ColumnEdit = grid.CheckEditor;
				grid.PrimaryView.Columns["Include"].Caption = UIContent.ColumnCaptionInclude;
			}
			if (hasColumns)
				includeCol.Fixed = FixedStyle.Left;

			// Data columns
			ArrayList readableColumns = mFactory.ReadableColumnNames;
			foreach (string columnName in readableColumns)
			{
				string dsColumnName = columnName;
				string caption = null;
				ColumnInfo info = mFactory.GetColumnInfo(columnName);
				if (info != null)
				{
					caption = info.mCaption;
					// Foreign-key columns are bound to a "-D" field that holds the human-readable
					// value written by CreateRow.
					if (info.Factory != null)
						dsColumnName += "-D";
				}
				if (caption == null)
					caption = Utility.FormatWord(columnName);

				GridColumn column = grid.PrimaryView.Columns.ColumnByFieldName(dsColumnName);
				if (column == null)
					column = grid.AddColumn(grid.PrimaryView, dsColumnName, caption, null, true);
				else
				{
					column.ColumnEdit = null;
					column.Caption = caption;
				}
				if (info != null)
				{
					column.ColumnEdit = RegisterController.GetDefaultEditor(grid, info);
					if (hasColumns && (info.mFixed != DevExpress.XtraGrid.Columns.FixedStyle.None))
					{
						// With a single readable column, fixing it would leave nothing to scroll,
						// so only its sort is set.
						if (readableColumns.Count > 1)	// Fixed columns need another column to scroll horizontally
							column.Fixed = info.mFixed;
						// Fixed columns also become ascending sort keys in the order they appear,
						// starting at index 0.
						column.SortIndex = sortIndex++;
						column.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
					}
					if (info.IsFormatable)
						mDpController.AddGridColumn(column, info.DecimalPrecision, info.FieldFormat);
				}
			}

			// System columns
			GridColumn uidColumn = grid.PrimaryView.Columns.ColumnByFieldName("UID");
			if (uidColumn == null)
				uidColumn = grid.AddColumn(grid.PrimaryView, "UID", string.Empty, -1, null, true);
			// The UID column stays in the data for row lookup but is never shown.
			uidColumn.VisibleIndex = -1;
			grid.PrimaryView.HideColumn("UID");
			grid.PrimaryView.RefreshColumnHeaderHeight();
		}

		#endregion

		#region Fill grid with data

		/// <summary>
		/// Rebuilds the whole table from the source job, replacing the earlier table, and rebuilds
		/// IncludedUids along the way. With no source job selected, the grid gets an empty table
		/// and the list stays empty.
		/// </summary>
		public void RefreshData(bool includeAll)
		{
			using (new WaitCursor())
			{
				if (mTable != null)
					mTable.Dispose();

				// Copies and sorts the prior selection so each loaded object can be checked
				// against it with BinarySearch.
				List<Guid> selectedUids = new List<Guid>(IncludedUids);
				selectedUids.Sort();
				IncludedUids.Clear();

				// UID is placed first, so the column loop below starts at 1 to keep it.
				ArrayList dataRequest = new ArrayList(mFactory.ReadableColumnNames);
				dataRequest.Insert(0, "UID");
				mTable = mFactory.CreateEmptyReportTable((string[])dataRequest.ToArray(typeof(string)));
				// Strings get unlimited length. Other Guid columns are removed, and i-- rechecks
				// the column that shifts into that slot. Integer enumerations become strings to
				// hold their display text.
				for (int i = 1; i < mTable.Columns.Count; i++)
				{
					if (mTable.Columns[i].DataType == typeof(string))
						mTable.Columns[i].MaxLength = -1;
					else if (mTable.Columns[i].DataType == typeof(Guid))
						mTable.Columns.RemoveAt(i--);
					else
					{
						ColumnInfo info = mFactory.GetColumnInfo(mTable.Columns[i].ColumnName);
						if ((info != null) && (info.IsEnumeration) && (info.Type == SqlDbType.Int))
							mTable.Columns[i].DataType = typeof(string);
					}
				}
				mTable.Columns.Add("Include", typeof(bool));
				if (mExtraColumns != null)
				{
					foreach(ColumnInfo info in mExtraColumns)
						mTable.Columns.Add(info.mColumnName, info.mDotNetType);
				}

				if (SelectedJob != null)
				{
					mTable.BeginLoadData();
					IEnumerable<BusinessObject> objects = System.Linq.Enumerable.Cast<BusinessObject>((mRowFilter == null) ? mFactory.GetBusinessObjects(SelectedJob) : mFactory.GetBusinessObjects(SelectedJob, mRowFilter));
					foreach (BusinessObject jobObject in objects)
					{
						// Call subscribers
						if ((IsObjectVisible == null) || (IsObjectVisible(this, jobObject)))
						{
							// A row is checked if includeAll is set or its UID was selected before
							// the refresh.
							bool include = includeAll || ((selectedUids != null) && (selectedUids.BinarySearch(jobObject.UID) > -1));
							// In single-select mode only the first matching row stays checked. For
							// example, with prior UIDs {x, y}, the first one loaded is included
							// and the other is not.
							if ((include) && (!mIsMultiSelect) && (IncludedUids.Count > 0))
								include = false;
							CreateRow(jobObject, include);
							if (include == true)
								IncludedUids.Add(jobObject.UID);
						}
					}
					if (mTable != null)
						DataAccessManager.TrimToSeconds(mTable);
					// Rows arrive in load order, so the list is sorted again to support
					// BinarySearch in Include.
					IncludedUids.Sort();
					mTable.EndLoadData();
				}

				mIncludeControl.GridControl.SetDataSource(mTable);
				mIncludeControl.GridControl.PrimaryView.ExpandAllGroups();

				// The best-fit row sample covers five screens of rows but never fewer than 100.
				// For example, a 600-pixel grid with 20-pixel rows gives 30 × 5 = 150, while a
				// 300-pixel grid gives max(100, 75) = 100.
				const int screenCount = 5;
				const int minimumBestFit = 100;

				int visibleRows = mIncludeControl.GridControl.Height / mIncludeControl.GridControl.PrimaryView.RowHeight;
				mIncludeControl.GridControl.PrimaryView.BestFitMaxRowCount = Math.Max(minimumBestFit, visibleRows * screenCount);
				mIncludeControl.GridControl.PrimaryView.BestFitColumns();
			}
		}

		/// <summary>
		/// Fills one row: UID, check state, each readable column (foreign keys under their "-D"
		/// name), and any extra columns. Nulls are stored as DBNull.
		/// </summary>
		private DataRow CreateRow(BusinessObject jobObject, bool include)
		{
			DataRow newRow = mTable.NewRow();
			newRow["UID"] = jobObject.UID;
			newRow["Include"] = include;
			foreach (string columnName in mFactory.ReadableColumnNames)
			{
				string dsColumnName = columnName;
				ColumnInfo info = mFactory.GetColumnInfo(columnName);
				// Use Display Column so that currency fields work
				object value = GetCellValue(jobObject, info);
				if (info.Factory != null)
					dsColumnName += "-D";
				// A value the column rejects is skipped, leaving that cell at its default.
				try { newRow[dsColumnName] = value ?? Convert.DBNull; }
				catch { }
			}
			if (mExtraColumns != null)
			{
				foreach(ColumnInfo info in mExtraColumns)
				{
					object value = GetCellValue(jobObject, info);
					newRow[info.mColumnName] = value ?? Convert.DBNull;
				}
			}
			mTable.Rows.Add(newRow);
			return newRow;
		}

		/// <summary>
		/// Foreign keys yield their human-readable value. Other columns yield the display value,
		/// with view-dependent values reduced to their DisplayValue.
		/// </summary>
		private object GetCellValue(BusinessObject businessObject, ColumnInfo info)
		{
			object result = null;
			if (info.Factory != null)
				result = businessObject.GetHumanReadableForeignKeyColumnValue(info.mColumnName);
			else
			{
				result = businessObject.GetDisplayColumnValue(info.mColumnName);
				if (result is IViewDependentValue)
					result = ((IViewDependentValue)result).DisplayValue;
			}
			return result;
		}
		#endregion

		#region Job Lookup Setup

		/// <summary>
		/// The lookup never opens its own popup because QueryPopUp is cancelled. Jobs are picked
		/// through the selection dialog on the button or F4. Delete or Backspace clears the value.
		/// </summary>
		internal void SetupJobLookUpEdit(RepositoryItemLookUpEdit editor, EventHandler editValueChangedHandler)
		{
			editor.Columns.Add(new LookUpColumnInfo("Code", 25, JobFactory.GetFactory().GetColumnInfo("Code").CleanCaption));
			editor.NullText = string.Format("[{0}]", UIContent.IncludeControllerSelectSourceJob);
			editor.DataSource = GetJobsView();
			editor.ValueMember = "Code";
			editor.DisplayMember = "Code";
			editor.SearchMode = SearchMode.OnlyInPopup;
			if (editValueChangedHandler != null)
				editor.EditValueChanged += editValueChangedHandler;
			editor.KeyDown += HandleLookUpKeyDown;
			editor.ButtonClick += new ButtonPressedEventHandler(HandleLookUpButtonClick);
			editor.QueryPopUp += new System.ComponentModel.CancelEventHandler(HandleLookUpQueryPopUp);
		}

		/// <summary>
		/// Lists jobs by code in ascending order, leaving out the job coded "HDLibrary" and the
		/// controller's own job.
		/// </summary>
		private IHDObjectView GetJobsView()
		{
			BusinessObjectView view = new BusinessObjectView(BidMaster.Instance, JobFactory.GetFactory(), true);
			Filter f = new Filter();
			f.AddCondition("Code", OperatorType.NOT_EQUAL, "HDLibrary");
			f.AddCondition("Code", OperatorType.NOT_EQUAL, mJob.Code);
			view.SetRawFilter(f);
			view.Sort = "Code ASC";
			view.ResetItems();
			return view;
		}

		private void HandleLookUpKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F4)
				HandleLookUpButtonClick(sender, null);
			else if ((e.KeyCode == Keys.Delete) || (e.KeyCode == Keys.Back))
				((LookUpEdit)sender).EditValue = null;
		}

		/// <summary>
		/// This function verifies that the edit value is a valid Job Code and attempts to correct it if it is not
		/// </summary>
		/// <param name="lookup"></param>
		/// <returns>True if the value was successfully corrected, otherwise false</returns>
		private bool VerifyJobLookUpEditValue(LookUpEdit lookup)
		{
			return VerifyJobLookUpEditValue(lookup, (string)lookup.EditValue);
		}

		/// <summary>
		/// Resolves the code to a job. An unknown code gives a null job, so the call returns false
		/// and leaves the edit value as it was.
		/// </summary>
		private bool VerifyJobLookUpEditValue(LookUpEdit lookup, string jobCode)
		{
			return VerifyJobLookUpEditValue(lookup, JobFactory.GetFactory().GetJob(jobCode));
		}

		/// <summary>
		/// Succeeds only for a job that needs no upgrade, writing its code into the editor. A job
		/// that needs an upgrade clears the editor and shows an error.
		/// </summary>
		private bool VerifyJobLookUpEditValue(LookUpEdit lookup, Job job)
		{
			bool success = false;
			if (job != null)
			{
				if (!job.IsUpgradeNeeded)
				{
					lookup.EditValue = job.Code;
					success = true;
				}
				else
				{
					lookup.EditValue = null;
					ErrorHandler.Instance.ShowError(UIContent.Error,
						string.Format(
							UIContent.JobUpgradeRequired, job.Code, Tokens.Components.ProductNameEstimate
						),
						null
					);
				}
			}
			return success;
		}

		private void HandleLookUpButtonClick(object sender, ButtonPressedEventArgs e)
		{
			LookUpEdit lookup = (LookUpEdit)sender;
			IHDObjectView view = (IHDObjectView)lookup.Properties.DataSource;
			// Passes the dialog a clone of the lookup's raw filter, or null when there is none.
			Filter filter = (view.RawFilter == null) ? null : (Filter)view.RawFilter.Clone();
			SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(BidMaster.Instance, JobFactory.GetFactory(), false, mParentForm, filter);
			if (!register.Cancelled)
			{
				Job job = (Job)register.SelectedRow;
				if (VerifyJobLookUpEditValue(lookup, job.Code))
				{
					mSelectedJob = job;
				}
			}
		}

		private void HandleLookUpQueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// On a valid code, loads that job as the source and refreshes with every row checked. On
		/// an invalid code, clears the source job and refreshes, leaving an empty grid.
		/// </summary>
		private void HandleJobEditValueChanged(object sender, EventArgs e)
		{
			if (VerifyJobLookUpEditValue(mIncludeControl.LookUpSelector))
			{
				// Snapshot of the already-loaded jobs, used to tell which jobs the load below
				// brings in.
				List<Job> loadedJobs = new List<Job>(JobFactory.GetFactory().GetLoadedJobs());

				try
				{
					mSelectedJob = Job.LoadJob((string)mIncludeControl.LookUpSelector.EditValue, false, true);
					RefreshData(true);
				}
				finally
				{
					// Look for any additional jobs that were loaded but not given back to us
					foreach (Job job in JobFactory.GetFactory().GetLoadedJobs())
					{
						// Jobs that were newly loaded, other than the controller's own job and
						// library jobs, are queued once for HDDispose to close. This runs in
						// finally so it also happens when the load or refresh throws.
						if ((!loadedJobs.Contains(job)) && (job != mJob) && (!job.IsLibraryJob) && (!mJobsToClose.Contains(job)))
						{
							mJobsToClose.Add(job);
						}
					}
				}
			}
			else
			{
				mSelectedJob = null;
				RefreshData(true);
			}
		}

		#endregion

		#region Selection Changed Notification

		/// <summary>
		/// Delegate for the UncheckAllExcept method.
		/// </summary>
		/// <param name="uid">The UID to exclude.</param>
		private delegate void GuidDelegate(Guid uid);

		/// <summary>
		/// Unchecks all entries in the grid except for the entry with the specified UID.
		/// </summary>
		/// <param name="uid">The UID of the entry to exclude.</param>
		private void UncheckAllExcept(Guid uid)
		{
			try
			{
				// The call runs later on the GUI thread, so the controller or control may already
				// be disposed by then. In that case nothing is touched.
				if ((!IsHDDisposed) && (!IsHDDisposing) && (!mIncludeControl.IsDisposed))
				{
					try
					{
						mIncludeControl.GridControl.BeginUpdate();
						foreach (DataRow row in mTable.Rows)
							row["Include"] = Object.Equals(row["UID"], uid);
						RaiseSelectionChanged();
					}
					finally
					{
						mIncludeControl.GridControl.EndUpdate();
					}
				}
			}
			finally
			{
				// we should always reset.
				mIsExcludeAllInvoked = false;
			}
		}

		#endregion

		/// <summary>
		/// Invokes subscribers synchronously on the calling thread.
		/// </summary>
		private void RaiseSelectionChanged()
		{
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}

		private DisplayStyle HandleCustomDisplayStyle(GridColumn column, object row)
		{
			DisplayStyle result = DisplayStyle.Normal;
			if (column.FieldName != "Include")
				result |= DisplayStyle.ReadOnly;
			return result;
		}

		private void HandleSavedViewLoaded(GridViewEx grid)
		{
			SetupGridColumns();
		}

		/// <summary>
		/// Saves the grid layout under the prefix plus table name when a register dialog closes or
		/// when the parent control becomes hidden.
		/// </summary>
		private void HandleParentVisibleChanged(object sender, EventArgs e)
		{
			if ((mParentForm is IRegisterDialog) || (!mParentControl.Visible))
			{
				// Save the layout
				if (mIncludeControl.GridControl.AllowSavedViews)
					Utility.SaveGridLayout(null, mSavedViewPrefix + mFactory.TableName, mIncludeControl.GridControl);
			}
		}

		/// <summary>
		/// Acts as one toggle: if any row is checked, all rows are unchecked; otherwise all are
		/// checked. For example, with three rows and one checked, all three end unchecked.
		/// </summary>
		private void HandleToggleIncludeAll(object sender, EventArgs e)
		{
			try
			{
				mIncludeControl.GridControl.BeginUpdate();
				bool changed = false;
				if (mTable.Rows.Count > 0)
				{
					bool include = true;
					foreach (DataRow row in mTable.Rows)
						if ((bool)row["Include"])
						{
							include = false;
							break;
						}
					// Only rows whose state actually changes are written and passed to Include,
					// and SelectionChanged is raised only when at least one row changed.
					foreach (DataRow row in mTable.Rows)
					{
						if ((bool)row["Include"] != include)
						{
							row["Include"] = include;
							changed = true;
							Include((Guid)row["UID"], include);
						}
					}
				}
				if (changed)
					RaiseSelectionChanged();
			}
			finally
			{
				mIncludeControl.GridControl.EndUpdate();
			}
		}

		#region IsObjectVisibleHandler

		public delegate bool IsObjectVisibleHandler(IncludeController sender, BusinessObject bo);

		#endregion
	}

	#endregion
}
