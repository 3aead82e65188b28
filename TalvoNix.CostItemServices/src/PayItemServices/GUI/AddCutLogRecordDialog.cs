/*
 * Shows a record dialog for add/cut log entries. Its header controls are bound to the entries'
 * properties, and four tree views show how totals, cost categories, hours and cost items change
 * before and after. Init must be called first: it binds the controls to a RecordDialogController,
 * captures the job and builds one DataTable per tree. Each row names the AddCutLog properties to
 * read, and its numbers start at zero. Whenever the controller supplies a new selection, or the
 * job's display currency changes, UpdateTrees reads those properties and rewrites the numbers in
 * place. Tree layouts are loaded under fixed keys when the trees are built and saved when the
 * dialog is hidden.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.GUI
{
	public class AddCutLogRecordDialog : AddCutLogRecordForm, IRecordDialog, INavigableRecord
	{
		/// <summary>
		/// Job taken from the controller in the first Init; the currency-change handler compares
		/// its Code to ignore events for other jobs.
		/// </summary>
		private Job mJob;
		/// <summary>
		/// Set only by the first Init call; later calls reuse it and just re-subscribe the event
		/// handlers.
		/// </summary>
		private RecordDialogController mDialogController;
		/// <summary>
		/// Data sources for the four trees, built once in InitTrees and afterwards only updated in
		/// place.
		/// </summary>
		private DataTable mPBSTable;
		private DataTable mCBSTable;
		private DataTable mCostItemTable;
		private DataTable mHoursTable;
		/// <summary>
		/// Current selection from the controller, read as AddCutLog; null or empty until the first
		/// HandleBusinessObjectsSet, and the update methods return early in that case.
		/// </summary>
		private ArrayList mSelectedObjects;
		/// <summary>
		/// Delegates stored in fields so the same instances are passed to each += and -=.
		/// </summary>
		private EventHandler mBusinessObjectsSetHandler;
		private EventHandler mFormAboutToCloseHandler;
		private ImageList mPBSImageList;

		/// <summary>
		/// Set by HandleBusinessObjectsSet: the first flag means at least one selected entry is a
		/// cost item change, the second means at least two are.
		/// </summary>
		private bool mHasCostItemChanges;
		private bool mHasMultipleCostItemChanges;

		/// <summary>
		/// Keys passed to InitCustomCaptions and InitLayout so each tree restores its own saved
		/// captions and layout.
		/// </summary>
		private const string mTreeLayoutKeyPBS = "AddCutLogRecordDialog.treePBS";
		private const string mTreeLayoutKeyCBS = "AddCutLogRecordDialog.treeCBS";
		private const string mTreeLayoutKeyHours = "AddCutLogRecordDialog.treeHours";
		private const string mTreeLayoutKeyCostItem = "AddCutLogRecordDialog.treeCostItem";

		/// <summary>
		/// Column names shared by the four tables. The *ColumnName columns hold names of AddCutLog
		/// properties to read, and Before, After and Difference (and their Billing forms) hold the
		/// numbers read from them.
		/// </summary>
		private static class TreeColumnNames
		{
			public const string UID = "UID";
			public const string Description = "Description";
			public const string Caption = "Caption";
			public const string CostCategoryUID = "CostCategoryUID";
			public const string ParentUID = "ParentUID";
			public const string ParentBeforeColumnName = "ParentBeforeColumnName";
			public const string ImageIndex = "ImageIndex";
			public const string BeforeColumnName = "BeforeColumnName";
			public const string AfterColumnName = "AfterColumnName";
			public const string Before = "Before";
			public const string After = "After";
			public const string Difference = "Difference";
			public const string BeforeColumnNameBilling = "BeforeColumnNameBilling";
			public const string AfterColumnNameBilling = "AfterColumnNameBilling";
			public const string BeforeBilling = "BeforeBilling";
			public const string AfterBilling = "AfterBilling";
			public const string DifferenceBilling = "DifferenceBilling";
		}

		/// <summary>
		/// Only prepares handlers and the PBS image list here; controls are bound and tables built
		/// later in Init, once a controller is known.
		/// </summary>
		public AddCutLogRecordDialog()
		{
			this.btnPrevious.Text = RecordDialogController.mPrevText;
			this.btnNext.Text = RecordDialogController.mNextText;
			this.mBusinessObjectsSetHandler = new EventHandler(this.HandleBusinessObjectsSet);
			this.mFormAboutToCloseHandler = new EventHandler(this.HandleFormAboutToClose);
			this.mPBSImageList = new ImageList();
			this.mPBSImageList.ImageSize = new System.Drawing.Size( 16, 16 );
			// Pixels of magenta in the PBS images are drawn transparent.
			this.mPBSImageList.TransparentColor = System.Drawing.Color.Magenta;
			PBSForm.AddPbsImages( this.mPBSImageList );

			// Subscribes to an application-wide singleton, so HDDispose must remove this handler
			// or the configuration keeps a reference to the dialog.
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged +=this.HandleCurrentDisplayCurrencyChanged;
		}

		/// <summary>
		/// Currency changes for other jobs are ignored. For a matching job, UpdateTrees is queued
		/// through GuiThreadInvoker rather than run inline, and only while the dialog is alive.
		/// </summary>
		private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
		{
			if(e.JobCode != mJob?.Code)
			{
				return;
			}

			if(this.IsAlive)
			{
				GuiThreadInvoker.BeginInvoke(((MethodInvoker)UpdateTrees));
			}
		}

		/// <summary>
		/// Removes the singleton subscription made in the constructor and frees the image list
		/// before base disposal.
		/// </summary>
		public override void HDDispose()
		{
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged -=this.HandleCurrentDisplayCurrencyChanged;

			this.mPBSImageList.Dispose();
			base.HDDispose();
		}

		#region IRecordDialog Members
		/// <summary>
		/// The first call binds the header controls to properties, captures the job and builds all
		/// four trees. A later call with a controller already set skips that setup and only removes
		/// the old handlers, so re-subscribing below does not attach them twice. Either way the
		/// trees are refreshed at once from the controller's current objects.
		/// </summary>
		public void Init(RecordDialogController controller)
		{
			//controller
			if(this.mDialogController == null)
			{
				mDialogController = controller;

				this.mDialogController.BindControlToProperty(this.lblUserName, "ChangedBy");
				this.mDialogController.BindControlToProperty(this.lblModified, "ChangedAt");

				this.mDialogController.BindControlToProperty(this.txtChangeOrderNumber, "ChangeOrderNumber");
				this.mDialogController.BindControlToProperty(this.txtJobStatus, "JobStatus");
				this.mDialogController.BindControlToProperty(this.dtChangeDate, "ChangeDate");
				this.mDialogController.BindControlToProperty(this.dtRequestDate, "RequestDate");
				this.mDialogController.BindControlToProperty(this.dtAnswerDate, "AnswerDate");
				this.mDialogController.BindControlToProperty(this.txtApprovedAmount, "ApprovedAmount");

				this.mDialogController.BindControlToProperty(this.lkupChangeAssignment, "ChangeAssignmentUID");
				this.mDialogController.BindControlToProperty(this.lkupChangeStatus, "ChangeStatusUID");
				// The tag lookups also pass their label controls to the controller.
				this.mDialogController.BindControlToProperty(this.lkupTag1, "UserTag1UID", this.lblTag1);
				this.mDialogController.BindControlToProperty(this.lkupTag2, "UserTag2UID", this.lblTag2);
				this.mDialogController.BindControlToProperty(this.lkupTag3, "UserTag3UID", this.lblTag3);

				this.mDialogController.BindControlToProperty(this.txtItem, "TableName");
				this.mDialogController.BindControlToProperty(this.txtDescriptor, "UniqueDescriptor");
				this.mDialogController.BindControlToProperty(this.txtAttribute, "Property");
				this.mDialogController.BindControlToProperty(this.txtOldValue, "OldPropertyValue");
				this.mDialogController.BindControlToProperty(this.txtNewValue, "NewPropertyValue");
				this.mDialogController.BindControlToProperty(this.txtNotes, "Notes");

				// The job must be captured before InitTrees, because InitPBSTree looks up PBS
				// items for this job.
				this.mJob = this.mDialogController.Job;

				this.InitTrees();
			}
			else
			{
				mDialogController.BusinessObjectsSet -= this.mBusinessObjectsSetHandler;
				mDialogController.FormAboutToClose -= this.mFormAboutToCloseHandler;
			}
			// Direct call with null arguments loads the current selection before any
			// BusinessObjectsSet event arrives.
			this.HandleBusinessObjectsSet(null, null);
			this.mDialogController.BusinessObjectsSet += this.mBusinessObjectsSetHandler;
			this.mDialogController.FormAboutToClose += this.mFormAboutToCloseHandler;
		}

		/// <summary>
		/// Reloads the selection and counts the entries whose IsCostItemChange is true. Zero such
		/// entries leave both flags false, one sets only mHasCostItemChanges, and two or more also
		/// set mHasMultipleCostItemChanges. For example, entries marked false, true, true set both
		/// flags. UpdateTrees then recomputes every tree.
		/// </summary>
		protected void HandleBusinessObjectsSet(object sender, EventArgs e)
		{
			if(this.mDialogController != null)
			{
				this.mSelectedObjects = this.mDialogController.GetBusinessObjects();

				mHasCostItemChanges = false;
				mHasMultipleCostItemChanges = false;

				// The foreach casts each element to AddCutLog, so the controller must supply only
				// AddCutLog objects.
				foreach(AddCutLog item in this.mSelectedObjects)
				{
					if(item.IsCostItemChange == false)
					{
						continue;
					}

					if(mHasCostItemChanges == true)
					{
						mHasMultipleCostItemChanges = true;
					}
					else
					{
						mHasCostItemChanges = true;
					}
				}

				this.UpdateTrees();
			}
		}
		#endregion

		#region trees
		/// <summary>
		/// Called once from the first Init; the update methods assume all four tables exist.
		/// </summary>
		private void InitTrees()
		{
			this.InitPBSTree();
			this.InitCBSTree();
			this.InitHoursTree();
			this.InitCostItemTree();
		}

		/// <summary>
		/// Currency of the first selected entry, used for column formatting and value conversion;
		/// null while nothing is selected.
		/// </summary>
		private ICurrency DisplayCurrency
		{
			get
			{
				if(mSelectedObjects == null || this.mSelectedObjects.Count == 0)
				{
					return null;
				}

				return ((AddCutLog)this.mSelectedObjects[0]).DisplayedCurrency;
			}
		}

		/// <summary>
		/// Refreshes the currency formatting of the tree columns before writing values, so new
		/// numbers are shown in the current display currency. The PBS, CBS and hours trees use the
		/// before/after pair, while the cost item tree sums over all entries.
		/// </summary>
		private void UpdateTrees()
		{
			if(this.IsAlive)
			{
				this.mDpController.RefreshCurrencyFormattedTreeListColumns(this.DisplayCurrency);

				this.UpdateCommonTree(this.treePBS, this.mPBSTable);
				this.UpdateCommonTree(this.treeCBS, this.mCBSTable);
				this.UpdateCommonTree(this.treeHours, this.mHoursTable);
				this.UpdateCostItemTree();
			}
		}

		/// <summary>
		/// With one entry, or when not in multi-edit, both outputs are the first selected entry. In
		/// multi-edit, before is the entry with the earliest ChangedAt and after the one with the
		/// latest. For example, entries changed at 9:00, 11:00 and 10:00 give before = the 9:00
		/// entry and after = the 11:00 entry. Because the comparisons are strict, ties keep the
		/// earlier entry in list order. Callers must ensure the selection is non-empty.
		/// </summary>
		private void GetBeforeAndAfter(out AddCutLog before, out AddCutLog after)
		{
			before = (AddCutLog)this.mSelectedObjects[0];
			after = (AddCutLog)this.mSelectedObjects[0];

			if(this.mDialogController.IsMultiEdit == true)
			{
				foreach(AddCutLog acl in this.mSelectedObjects)
				{
					if(acl.ChangedAt < before.ChangedAt)
					{
						before = acl;
					}

					if(acl.ChangedAt > after.ChangedAt)
					{
						after = acl;
					}
				}
			}
		}

		private void InitPBSTree()
		{
			this.mPBSTable = new DataTable("PBSChanges");
			this.mPBSTable.Columns.Add(TreeColumnNames.UID, typeof(Guid));
			this.mPBSTable.Columns.Add(TreeColumnNames.ParentUID, typeof(Guid));
			this.mPBSTable.Columns.Add(TreeColumnNames.Description, typeof(string));
			this.mPBSTable.Columns.Add(TreeColumnNames.ImageIndex, typeof(int));
			this.mPBSTable.Columns.Add(TreeColumnNames.BeforeColumnName, typeof(string));
			this.mPBSTable.Columns.Add(TreeColumnNames.AfterColumnName, typeof(string));
			this.mPBSTable.Columns.Add(TreeColumnNames.Before, typeof(double));
			this.mPBSTable.Columns.Add(TreeColumnNames.After, typeof(double));
			this.mPBSTable.Columns.Add(TreeColumnNames.Difference, typeof(double));

			this.mPBSTable.Columns.Add(TreeColumnNames.BeforeColumnNameBilling, typeof(string));
			this.mPBSTable.Columns.Add(TreeColumnNames.AfterColumnNameBilling, typeof(string));
			this.mPBSTable.Columns.Add(TreeColumnNames.BeforeBilling, typeof(double));
			this.mPBSTable.Columns.Add(TreeColumnNames.AfterBilling, typeof(double));
			this.mPBSTable.Columns.Add(TreeColumnNames.DifferenceBilling, typeof(double));

			// UID is the key, so each PBS item may appear only once among the rows.
			this.mPBSTable.PrimaryKey = new DataColumn[] {this.mPBSTable.Columns[TreeColumnNames.UID]};

			// Each predefined PBS item is paired with the names of its old and new charge
			// properties and its old and new billing properties on AddCutLog; UpdateCommonTree
			// later reads these names from the row.
			var pbsItemsToAdd = new[]
			                    {
				                    new { OldCharge = "OldTargetPrice" , NewCharge = "NewTargetPrice" , OldBilling = "OldTargetPriceBilling", NewBilling = "NewTargetPriceBilling", ID = PBSItemFactory.PredefinedID.TargetPrice},
				                    new { OldCharge = "OldProfit" , NewCharge = "NewProfit" , OldBilling = "OldProfitBilling", NewBilling = "NewProfitBilling", ID = PBSItemFactory.PredefinedID.Markup},
				                    new { OldCharge = "OldTotalCost" , NewCharge = "NewTotalCost", OldBilling = "OldTotalCostBilling", NewBilling = "NewTotalCostBilling",  ID = PBSItemFactory.PredefinedID.Cost},
				                    new { OldCharge = "OldIndirectCost" , NewCharge = "NewIndirectCost" , OldBilling = "OldIndirectCostBilling", NewBilling = "NewIndirectCostBilling",  ID = PBSItemFactory.PredefinedID.IndirectCost},
				                    new { OldCharge = "OldDirectCost" , NewCharge = "NewDirectCost" , OldBilling = "OldDirectCostBilling", NewBilling = "NewDirectCostBilling", ID = PBSItemFactory.PredefinedID.DirectCost}
			                    };

			// BeginLoadData suspends constraint checks and notifications until EndLoadData, which
			// checks the primary key once for all rows.
			this.mPBSTable.BeginLoadData();
			foreach (var pbsItemToAdd in pbsItemsToAdd)
			{
				DataRow newRow = this.mPBSTable.NewRow();

				// Tree position, icon and description come from the job's PBS item with the
				// predefined ID; only the property names come from the table above.
				PBSItem pbs = PBSItemFactory.GetFactory().GetPBSItem(this.mJob, pbsItemToAdd.ID);
				newRow[TreeColumnNames.UID] = pbs.UID;
				newRow[TreeColumnNames.ParentUID] = pbs.ParentUID;
				newRow[TreeColumnNames.ImageIndex] = PBSDialog.GetImageIndex(pbs);
				newRow[TreeColumnNames.Description] = pbs.Description;
				newRow[TreeColumnNames.BeforeColumnName] = pbsItemToAdd.OldCharge;
				newRow[TreeColumnNames.AfterColumnName] = pbsItemToAdd.NewCharge;
				// Values start at zero and are filled by UpdateCommonTree once a selection exists.
				newRow[TreeColumnNames.Before] = 0;
				newRow[TreeColumnNames.After] = 0;
				newRow[TreeColumnNames.Difference] = 0;

				newRow[TreeColumnNames.BeforeColumnNameBilling] = pbsItemToAdd.OldBilling;
				newRow[TreeColumnNames.AfterColumnNameBilling] = pbsItemToAdd.NewBilling;
				newRow[TreeColumnNames.BeforeBilling] = 0;
				newRow[TreeColumnNames.AfterBilling] = 0;
				newRow[TreeColumnNames.DifferenceBilling] = 0;

				this.mPBSTable.Rows.Add(newRow);
			}
			this.mPBSTable.EndLoadData();

			this.treePBS.OptionsBehavior.AutoPopulateColumns = false;
			this.treePBS.OptionsView.AutoWidth = false;

			this.treePBS.ParentFieldName = TreeColumnNames.ParentUID;
			this.treePBS.KeyFieldName = TreeColumnNames.UID;
			// Rows whose ParentUID equals Guid.Empty become root nodes.
			this.treePBS.RootValue = Guid.Empty;

			this.treePBS.DataSource = this.mPBSTable;
			this.treePBS.ImageIndexFieldName = TreeColumnNames.ImageIndex;
			this.treePBS.SelectImageList = this.mPBSImageList;

			// The PBS tree is a currency tree, so it gets billing columns, and its description
			// caption is taken from the PBS factory's Description column.
			this.AddCommonColumns(this.treePBS, true, TreeColumnNames.Description, PBSItemFactory.GetFactory().GetColumnInfo("Description").CleanCaption);
			this.treePBS.ExpandAll();

			this.treePBS.OptionsBehavior.Editable = false;

			this.treePBS.InitCustomCaptions(mTreeLayoutKeyPBS);
			// InitLayout returns false when no saved layout was restored, and the columns are then
			// sized to their content.
			if (!this.treePBS.InitLayout(mTreeLayoutKeyPBS))
			{
				this.treePBS.BestFitColumns();
			}
		}

		private void InitCBSTree()
		{
			this.mCBSTable = new DataTable("CBSChanges");
			this.mCBSTable.Columns.Add(TreeColumnNames.CostCategoryUID, typeof(int));
			this.mCBSTable.Columns.Add(TreeColumnNames.ParentUID, typeof(int));
			this.mCBSTable.Columns.Add(TreeColumnNames.Caption, typeof(string));
			this.mCBSTable.Columns.Add(TreeColumnNames.BeforeColumnName, typeof(string));
			this.mCBSTable.Columns.Add(TreeColumnNames.AfterColumnName, typeof(string));
			this.mCBSTable.Columns.Add(TreeColumnNames.Before, typeof(double));
			this.mCBSTable.Columns.Add(TreeColumnNames.After, typeof(double));
			this.mCBSTable.Columns.Add(TreeColumnNames.Difference, typeof(double));

			this.mCBSTable.Columns.Add(TreeColumnNames.BeforeColumnNameBilling, typeof(string));
			this.mCBSTable.Columns.Add(TreeColumnNames.AfterColumnNameBilling, typeof(string));
			this.mCBSTable.Columns.Add(TreeColumnNames.BeforeBilling, typeof(double));
			this.mCBSTable.Columns.Add(TreeColumnNames.AfterBilling, typeof(double));
			this.mCBSTable.Columns.Add(TreeColumnNames.DifferenceBilling, typeof(double));

			this.mCBSTable.PrimaryKey = new DataColumn[] {this.mCBSTable.Columns[TreeColumnNames.CostCategoryUID]};

			this.mCBSTable.BeginLoadData();

			// Runs Length + 1 times: i = 0 is cost category index 0, and each later i maps to
			// TopLevelCategoryIndices[i - 1]. With three top-level indices there are four rows.
			// The four AddCutLogCost name arrays must therefore have at least Length + 1 entries,
			// in the same order.
			for(int i = 0; i <= CostCategoryManager.TopLevelCategoryIndices.Length; ++i)
			{
				ColumnInfo oldTotalCostInfo = AddCutLogFactory.GetFactory().
					GetColumnInfo(AddCutLogCost.mJobOldTotalCostColumnNames[i]);
				ColumnInfo newTotalCostInfo = AddCutLogFactory.GetFactory().
					GetColumnInfo(AddCutLogCost.mJobNewTotalCostColumnNames[i]);

				ColumnInfo oldBillingTotalCostInfo = AddCutLogFactory.GetFactory().
					GetColumnInfo(AddCutLogCost.mJobOldTotalCostBillingColumnNames[i]);
				ColumnInfo newBillingTotalCostInfo = AddCutLogFactory.GetFactory().
					GetColumnInfo(AddCutLogCost.mJobNewTotalCostBillingColumnNames[i]);

				CostCategory cc = CostCategoryManager.GetCostCategory(i == 0 ? 0 : CostCategoryManager.TopLevelCategoryIndices[i - 1]);
				DataRow newRow = this.mCBSTable.NewRow();
				newRow[TreeColumnNames.CostCategoryUID] = cc.UID;
				// A category without a parent gets -1, which matches RootValue below and so
				// becomes a root node.
				newRow[TreeColumnNames.ParentUID] = cc.Parent == null ? -1 : cc.Parent.UID;
				newRow[TreeColumnNames.Caption] = cc.Caption;
				// Stores the factory's column names, not the values, so UpdateCommonTree can look
				// up the same ColumnInfo on every refresh.
				newRow[TreeColumnNames.BeforeColumnName] = oldTotalCostInfo.mColumnName;
				newRow[TreeColumnNames.AfterColumnName] = newTotalCostInfo.mColumnName;
				newRow[TreeColumnNames.Before] = 0;
				newRow[TreeColumnNames.After] = 0;
				newRow[TreeColumnNames.Difference] = 0;

				newRow[TreeColumnNames.BeforeColumnNameBilling] = oldBillingTotalCostInfo.mColumnName;
				newRow[TreeColumnNames.AfterColumnNameBilling] = newBillingTotalCostInfo.mColumnName;
				newRow[TreeColumnNames.BeforeBilling] = 0;
				newRow[TreeColumnNames.AfterBilling] = 0;
				newRow[TreeColumnNames.DifferenceBilling] = 0;

				this.mCBSTable.Rows.Add(newRow);
			}
			this.mCBSTable.EndLoadData();

			this.treeCBS.OptionsBehavior.AutoPopulateColumns = false;
			this.treeCBS.OptionsView.AutoWidth = false;

			this.treeCBS.ParentFieldName = TreeColumnNames.ParentUID;
			this.treeCBS.KeyFieldName = TreeColumnNames.CostCategoryUID;
			this.treeCBS.RootValue = -1;

			this.treeCBS.DataSource = this.mCBSTable;

			this.AddCommonColumns(this.treeCBS, true, TreeColumnNames.Caption, UIContent.CostCategory);
			this.treeCBS.ExpandAll();

			this.treeCBS.OptionsBehavior.Editable = false;

			this.treeCBS.InitCustomCaptions(mTreeLayoutKeyCBS);
			if (!this.treeCBS.InitLayout(mTreeLayoutKeyCBS))
			{
				this.treeCBS.BestFitColumns();
			}
		}

		private void InitHoursTree()
		{
			// The hours table has no billing columns; UpdateCommonTree checks this and skips
			// billing for it.
			this.mHoursTable = new DataTable("HoursChanges");
			this.mHoursTable.Columns.Add(TreeColumnNames.BeforeColumnName, typeof(string));
			this.mHoursTable.Columns.Add(TreeColumnNames.ParentBeforeColumnName, typeof(string));
			this.mHoursTable.Columns.Add(TreeColumnNames.AfterColumnName, typeof(string));
			this.mHoursTable.Columns.Add(TreeColumnNames.Caption, typeof(string));
			this.mHoursTable.Columns.Add(TreeColumnNames.Before, typeof(double));
			this.mHoursTable.Columns.Add(TreeColumnNames.After, typeof(double));
			this.mHoursTable.Columns.Add(TreeColumnNames.Difference, typeof(double));

			// Rows are keyed by their before-property name, and that same name serves as the
			// parent reference for child rows.
			this.mHoursTable.PrimaryKey = new DataColumn[] {this.mHoursTable.Columns[TreeColumnNames.BeforeColumnName]};

			this.mHoursTable.BeginLoadData();
			DataRow newRow = this.mHoursTable.NewRow();
			newRow[TreeColumnNames.BeforeColumnName] = "OldTotalManHours";
			newRow[TreeColumnNames.AfterColumnName] = "NewTotalManHours";
			newRow[TreeColumnNames.Caption] = UIContent.AddCutLogCaptionManHoursTotal;
			newRow[TreeColumnNames.Before] = 0;
			newRow[TreeColumnNames.After] = 0;
			newRow[TreeColumnNames.Difference] = 0;
			this.mHoursTable.Rows.Add(newRow);

			// Man-hours and maintenance man-hours rows name "OldTotalManHours" as parent, so they
			// nest under the total row; the total and equipment rows leave the parent field unset.
			newRow = this.mHoursTable.NewRow();
			newRow[TreeColumnNames.BeforeColumnName] = "OldManHours";
			newRow[TreeColumnNames.ParentBeforeColumnName] = "OldTotalManHours";
			newRow[TreeColumnNames.AfterColumnName] = "NewManHours";
			newRow[TreeColumnNames.Caption] = UIContent.AddCutLogCaptionManHours;
			newRow[TreeColumnNames.Before] = 0;
			newRow[TreeColumnNames.After] = 0;
			newRow[TreeColumnNames.Difference] = 0;
			this.mHoursTable.Rows.Add(newRow);

			newRow = this.mHoursTable.NewRow();
			newRow[TreeColumnNames.BeforeColumnName] = "OldManHoursMaintenance";
			newRow[TreeColumnNames.ParentBeforeColumnName] = "OldTotalManHours";
			newRow[TreeColumnNames.AfterColumnName] = "NewManHoursMaintenance";
			newRow[TreeColumnNames.Caption] = UIContent.AddCutLogCaptionManHoursMaintenance;
			newRow[TreeColumnNames.Before] = 0;
			newRow[TreeColumnNames.After] = 0;
			newRow[TreeColumnNames.Difference] = 0;
			this.mHoursTable.Rows.Add(newRow);

			newRow = this.mHoursTable.NewRow();
			newRow[TreeColumnNames.BeforeColumnName] = "OldEquipHours";
			newRow[TreeColumnNames.AfterColumnName] = "NewEquipHours";
			newRow[TreeColumnNames.Caption] = UIContent.AddCutLogCaptionEquipmentHours;
			newRow[TreeColumnNames.Before] = 0;
			newRow[TreeColumnNames.After] = 0;
			newRow[TreeColumnNames.Difference] = 0;
			this.mHoursTable.Rows.Add(newRow);

			this.mHoursTable.EndLoadData();

			this.treeHours.OptionsBehavior.AutoPopulateColumns = false;
			this.treeHours.OptionsView.AutoWidth = false;

			this.treeHours.KeyFieldName = TreeColumnNames.BeforeColumnName;
			this.treeHours.ParentFieldName = TreeColumnNames.ParentBeforeColumnName;
			this.treeHours.RootValue = -1;

			this.treeHours.DataSource = this.mHoursTable;
			// isCurrency is false, so the value columns use hour precision and plain number
			// format, and no billing columns are added.
			this.AddCommonColumns(this.treeHours, false, TreeColumnNames.Caption, UIContent.AddCutLogColumnHoursDescription);
			this.treeHours.ExpandAll();

			this.treeHours.OptionsBehavior.Editable = false;

			this.treeHours.InitCustomCaptions(mTreeLayoutKeyHours);
			if (!this.treeHours.InitLayout(mTreeLayoutKeyHours))
			{
				this.treeHours.BestFitColumns();
			}
		}

		/// <summary>
		/// Adds the description column, then Before, After and Difference. Currency trees also get
		/// the three billing columns. isCurrency chooses both the captions and the precision:
		/// CostSummary with currency formatting, or Hours with number formatting. The display
		/// currency is read now and may be null before any selection; UpdateTrees refreshes it
		/// later.
		/// </summary>
		private void AddCommonColumns(TreeListEx tree, bool isCurrency, string descriptionColumnName, string descriptionColumnCaption)
		{
			ICurrency displayCurrency = this.DisplayCurrency;
			DecimalPrecision? dp = isCurrency ? DecimalPrecision.CostSummary : DecimalPrecision.Hours;

			this.AddTreeColumn(tree, descriptionColumnName, descriptionColumnCaption, null, null);
			this.AddTreeColumn(tree, TreeColumnNames.Before, isCurrency ? UIContent.AddCutLogTreeColumnBefore : UIContent.AddCutLogColumnPrefixBefore, dp, displayCurrency);
			this.AddTreeColumn(tree, TreeColumnNames.After, isCurrency ? UIContent.AddCutLogTreeColumnAfter : UIContent.AddCutLogColumnPrefixAfter, dp, displayCurrency);
			this.AddTreeColumn(tree, TreeColumnNames.Difference, isCurrency ? UIContent.AddCutLogTreeColumnDifference : UIContent.AddCutLogColumnPrefixDifference, dp, displayCurrency);

			if(isCurrency)
			{
				this.AddTreeColumn(tree, TreeColumnNames.BeforeBilling, UIContent.AddCutLogTreeColumnBeforeBilling, dp, displayCurrency);
				this.AddTreeColumn(tree, TreeColumnNames.AfterBilling, UIContent.AddCutLogTreeColumnAfterBilling, dp, displayCurrency);
				this.AddTreeColumn(tree, TreeColumnNames.DifferenceBilling, UIContent.AddCutLogTreeColumnDifferenceBilling, dp, displayCurrency);
			}
		}

		/// <summary>
		/// Adds a bound column at the end of the tree. Users cannot move, sort or hide it through
		/// the customization form. A null dp adds no format, as for the description column;
		/// otherwise the column is registered with the precision controller, which formats it and
		/// refreshes it when the currency changes.
		/// </summary>
		private TreeListColumn AddTreeColumn(TreeListEx tree, string fieldName, string caption, DecimalPrecision? dp, ICurrency currency)
		{
			TreeListColumn column = tree.Columns.AddField(fieldName);
			column.Caption = caption;
			column.OptionsColumn.AllowMove = false;
			column.OptionsColumn.AllowMoveToCustomizationForm = false;
			column.OptionsColumn.AllowSort = false;
			column.OptionsColumn.ShowInCustomizationForm = false;
			column.OptionsColumn.FixedWidth = false;
			// Count already includes the column just added, so this places it after all earlier
			// columns.
			column.VisibleIndex = tree.Columns.Count;

			if(dp == DecimalPrecision.CostSummary)
			{
				this.mDpController.AddTreeListColumn(column, dp.Value, FieldFormat.Currency, currency);
			}
			else if(dp == DecimalPrecision.Hours)
			{
				this.mDpController.AddTreeListColumn(column, dp.Value, FieldFormat.Number);
			}

			return column;
		}

		/// <summary>
		/// Fills each row from the before/after pair: Before reads the row's old-property name from
		/// the earliest entry, and After reads the new-property name from the latest. Difference is
		/// after minus before, so 1000 before and 1250 after give 250. Billing values are filled
		/// only if the table has billing columns. Nothing changes when the selection is empty.
		/// </summary>
		private void UpdateCommonTree(TreeList treeList, DataTable dataTable)
		{
			if(this.mSelectedObjects != null && this.mSelectedObjects.Count > 0)
			{
				AddCutLog before;
				AddCutLog after;
				this.GetBeforeAndAfter(out before, out after);
				// DataColumnCollection returns null for an unknown name, so the hours table (no
				// BeforeBilling column) skips the billing part.
				bool hasBillings = dataTable.Columns[TreeColumnNames.BeforeBilling] != null;

				AddCutLogFactory factory = AddCutLogFactory.GetFactory();
				dataTable.BeginLoadData();
				// BeginUpdate and BeginLoadData batch the row edits, so the tree repaints once
				// after the loop and not per cell.
				treeList.BeginUpdate();
				foreach(DataRow dataRow in dataTable.Rows)
				{
					ColumnInfo beforeInfo = factory.
						GetColumnInfo((string)dataRow[TreeColumnNames.BeforeColumnName]);
					ColumnInfo afterInfo = factory.
						GetColumnInfo((string)dataRow[TreeColumnNames.AfterColumnName]);

					double beforeValue = this.GetColumnDouble(beforeInfo, before);
					double afterValue = this.GetColumnDouble(afterInfo, after);
					dataRow[TreeColumnNames.Before] = beforeValue;
					dataRow[TreeColumnNames.After] = afterValue;
					dataRow[TreeColumnNames.Difference] = afterValue - beforeValue;

					if(hasBillings)
					{
						beforeInfo = factory.
							GetColumnInfo((string)dataRow[TreeColumnNames.BeforeColumnNameBilling]);
						afterInfo = factory.
							GetColumnInfo((string)dataRow[TreeColumnNames.AfterColumnNameBilling]);

						beforeValue = this.GetColumnDouble(beforeInfo, before);
						afterValue = this.GetColumnDouble(afterInfo, after);
						dataRow[TreeColumnNames.BeforeBilling] = beforeValue;
						dataRow[TreeColumnNames.AfterBilling] = afterValue;
						dataRow[TreeColumnNames.DifferenceBilling] = afterValue - beforeValue;
					}
				}
				treeList.EndUpdate();
				dataTable.EndLoadData();
			}
		}

		/// <summary>
		/// Built like the CBS table, one row per cost category over the same Length + 1 range, but
		/// reading the cost item charge-rate and billing-rate property names. Unlike InitCBSTree it
		/// does not expand all nodes or set the tree read-only.
		/// </summary>
		private void InitCostItemTree()
		{
			this.mCostItemTable = new DataTable("CostItemChanges");
			this.mCostItemTable.Columns.Add(TreeColumnNames.CostCategoryUID, typeof(int));
			this.mCostItemTable.Columns.Add(TreeColumnNames.ParentUID, typeof(int));
			this.mCostItemTable.Columns.Add(TreeColumnNames.Caption, typeof(string));
			this.mCostItemTable.Columns.Add(TreeColumnNames.BeforeColumnName, typeof(string));
			this.mCostItemTable.Columns.Add(TreeColumnNames.AfterColumnName, typeof(string));
			this.mCostItemTable.Columns.Add(TreeColumnNames.Before, typeof(double));
			this.mCostItemTable.Columns.Add(TreeColumnNames.After, typeof(double));
			this.mCostItemTable.Columns.Add(TreeColumnNames.Difference, typeof(double));
			this.mCostItemTable.Columns.Add(TreeColumnNames.BeforeBilling, typeof(double));
			this.mCostItemTable.Columns.Add(TreeColumnNames.AfterBilling, typeof(double));
			this.mCostItemTable.Columns.Add(TreeColumnNames.DifferenceBilling, typeof(double));
			this.mCostItemTable.Columns.Add(TreeColumnNames.BeforeColumnNameBilling, typeof(string));
			this.mCostItemTable.Columns.Add(TreeColumnNames.AfterColumnNameBilling, typeof(string));

			this.mCostItemTable.PrimaryKey = new[] {this.mCostItemTable.Columns[TreeColumnNames.CostCategoryUID]};

			this.mCostItemTable.BeginLoadData();

			for(int i = 0; i <= CostCategoryManager.TopLevelCategoryIndices.Length; ++i)
			{
				ColumnInfo oldChargeTotalCostInfo = AddCutLogFactory.GetFactory().
					GetColumnInfo(AddCutLogCost.mCostItemOldChargeRateTotalCostColumnNames[i]);
				ColumnInfo newChargeTotalCostInfo = AddCutLogFactory.GetFactory().
					GetColumnInfo(AddCutLogCost.mCostItemNewChargeRateTotalCostColumnNames[i]);
				ColumnInfo oldBillingTotalCostInfo = AddCutLogFactory.GetFactory().
					GetColumnInfo(AddCutLogCost.mCostItemOldBillingRateTotalCostColumnNames[i]);
				ColumnInfo newBillingTotalCostInfo = AddCutLogFactory.GetFactory().
					GetColumnInfo(AddCutLogCost.mCostItemNewBillingRateTotalCostColumnNames[i]);

				CostCategory cc = CostCategoryManager.GetCostCategory(i == 0 ? 0 : CostCategoryManager.TopLevelCategoryIndices[i - 1]);
				DataRow newRow = this.mCostItemTable.NewRow();
				newRow[TreeColumnNames.CostCategoryUID] = cc.UID;
				newRow[TreeColumnNames.ParentUID] = cc.Parent == null ? -1 : cc.Parent.UID;
				newRow[TreeColumnNames.Caption] = cc.Caption;
				newRow[TreeColumnNames.BeforeColumnName] = oldChargeTotalCostInfo.mColumnName;
				newRow[TreeColumnNames.AfterColumnName] = newChargeTotalCostInfo.mColumnName;
				newRow[TreeColumnNames.Before] = 0;
				newRow[TreeColumnNames.After] = 0;
				newRow[TreeColumnNames.Difference] = 0;

				newRow[TreeColumnNames.BeforeColumnNameBilling] = oldBillingTotalCostInfo.mColumnName;
				newRow[TreeColumnNames.AfterColumnNameBilling] = newBillingTotalCostInfo.mColumnName;
				newRow[TreeColumnNames.BeforeBilling] = 0;
				newRow[TreeColumnNames.AfterBilling] = 0;
				newRow[TreeColumnNames.DifferenceBilling] = 0;

				this.mCostItemTable.Rows.Add(newRow);
			}
			this.mCostItemTable.EndLoadData();

			this.treeCostItem.OptionsBehavior.AutoPopulateColumns = false;
			this.treeCostItem.OptionsView.AutoWidth = false;

			this.treeCostItem.ParentFieldName = TreeColumnNames.ParentUID;
			this.treeCostItem.KeyFieldName = TreeColumnNames.CostCategoryUID;
			this.treeCostItem.RootValue = -1;

			this.treeCostItem.DataSource = this.mCostItemTable;

			this.AddCommonColumns(this.treeCostItem, true, TreeColumnNames.Caption, UIContent.CostCategory);

			this.treeCostItem.InitCustomCaptions(mTreeLayoutKeyCostItem);
			if(!this.treeCostItem.InitLayout(mTreeLayoutKeyCostItem))
			{
				this.treeCostItem.BestFitColumns();
			}
		}

		/// <summary>
		/// Hides the cost item tab when no selected entry is a cost item change and stops there.
		/// Otherwise it shows the tab, uses the plural caption when two or more entries qualify,
		/// and fills each category row.
		/// </summary>
		private void UpdateCostItemTree()
		{
			if(this.IsAlive && this.mSelectedObjects != null && this.mSelectedObjects.Count > 0)
			{
				if(this.mHasCostItemChanges == false)
				{
					if(this.tabCosts.TabPages.Contains(this.tabpgCostItem))
					{
						this.tabCosts.TabPages.Remove(this.tabpgCostItem);
						// Removing or adding the page resets the selection to the first tab, so
						// the selected index stays valid.
						this.tabCosts.SelectedTabPageIndex = 0;
					}
					return;
				}

				if(this.tabCosts.TabPages.Contains(this.tabpgCostItem) == false)
				{
					this.tabCosts.TabPages.Add(this.tabpgCostItem);
					this.tabCosts.SelectedTabPageIndex = 0;
				}
				this.tabpgCostItem.Text = this.mHasMultipleCostItemChanges ? UIContent.AddCutLogRecordDialogTabPageTextImpactCostItems : UIContent.AddCutLogRecordDialogTabPageTextImpactCostItem;

				this.mCostItemTable.BeginLoadData();
				this.treeCostItem.BeginUpdate();

				// Retrieved here but not read by the loop below.
				AddCutLog firstSelectedObject = (AddCutLog)this.mSelectedObjects[0];

				AddCutLogFactory factory = AddCutLogFactory.GetFactory();
				// Unlike UpdateCommonTree, each value is summed over every selected entry instead
				// of taken from the earliest and latest. For example, two entries with before
				// charges 100 and 200 and after charges 150 and 260 give Before 300, After 410,
				// Difference 110. Entries that are not cost item changes are included in the sums
				// as well.
				foreach(DataRow row in this.mCostItemTable.Rows)
				{
					double beforeChargeValue = 0;
					double afterChargeValue = 0;
					double beforeBillingValue = 0;
					double afterBillingValue = 0;

					foreach(AddCutLog item in this.mSelectedObjects)
					{
						ColumnInfo beforeChargeInfo = factory.
							GetColumnInfo((string)row[TreeColumnNames.BeforeColumnName]);
						ColumnInfo afterChargeInfo = factory.
							GetColumnInfo((string)row[TreeColumnNames.AfterColumnName]);
						ColumnInfo beforeBillingInfo = factory.
							GetColumnInfo((string)row[TreeColumnNames.BeforeColumnNameBilling]);
						ColumnInfo afterBillingInfo = factory.
							GetColumnInfo((string)row[TreeColumnNames.AfterColumnNameBilling]);
						beforeChargeValue += this.GetColumnDouble(beforeChargeInfo, item);
						afterChargeValue += this.GetColumnDouble(afterChargeInfo, item);
						beforeBillingValue += this.GetColumnDouble(beforeBillingInfo, item);
						afterBillingValue += this.GetColumnDouble(afterBillingInfo, item);
					}
					row[TreeColumnNames.Before] = beforeChargeValue;
					row[TreeColumnNames.After] = afterChargeValue;
					row[TreeColumnNames.Difference] = afterChargeValue - beforeChargeValue;
					row[TreeColumnNames.BeforeBilling] = beforeBillingValue;
					row[TreeColumnNames.AfterBilling] = afterBillingValue;
					row[TreeColumnNames.DifferenceBilling] = afterBillingValue - beforeBillingValue;
				}
				this.treeCostItem.EndUpdate();
				this.mCostItemTable.EndLoadData();
			}
		}

		/// <summary>
		/// Reads the property described by info from bo. An index of zero or more selects the
		/// indexed accessor. The result is unboxed as double, so the property must hold a double.
		/// Columns marked as currency-dependent are converted to the dialog's display currency; all
		/// other columns are returned unchanged.
		/// </summary>
		private double GetColumnDouble(ColumnInfo info, BusinessObject bo)
		{
			double retValue;
			if(info.mIndex >= 0)
			{
				retValue = (double)info.GetPropertyFromBusinessObject(bo, info.mIndex);
			}
			else
			{
				retValue = (double)info.GetPropertyFromBusinessObject(bo);
			}
			if(info.mIsCurrencyDependentColumn == false)
			{
				return retValue;
			}
			return CurrencyValue.GetDisplayValue(retValue, this.DisplayCurrency);
		}
		#endregion

		#region event handlers
		/// <summary>
		/// Detaches from the controller when the form closes; a later Init call subscribes again.
		/// </summary>
		private void HandleFormAboutToClose(object sender, EventArgs e)
		{
			this.mDialogController.BusinessObjectsSet -= this.mBusinessObjectsSetHandler;
			this.mDialogController.FormAboutToClose -= this.mFormAboutToCloseHandler;
		}
		#endregion

		/// <summary>
		/// When the dialog is hidden, each of the four trees saves its layout, which InitLayout
		/// restores on the next build under the same keys.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if(!this.Visible)
			{
				TreeListEx[] treeLists = {this.treePBS, this.treeCBS, this.treeHours, this.treeCostItem};
				foreach(TreeListEx tree in treeLists)
				{
					tree.SaveLayout();
				}
			}
		}
	}
}
