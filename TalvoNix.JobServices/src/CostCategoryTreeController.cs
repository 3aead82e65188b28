/*
 * Builds and drives a DevExpress tree list that shows cost figures per cost category for one or
 * several cost items at once. SetCostItems and DisplayCosts move work onto the GUI thread. The
 * first SetCostItemsWork call builds a DataTable whose rows mirror CostCategoryManager's category
 * tree, plus optional billing-rate rows, and whose columns follow the Show* flags; those flags
 * must therefore be set before that first call. LoadCostTable writes a value into a cell when
 * every selected item agrees and DBNull otherwise, and the display handler turns DBNull into
 * variation or "none selected" text. User edits go back through HandleCellValueChanged to the
 * ICostChangedHandler, while InputController lock state and top-level rules decide, per focused
 * node, which columns are read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Resources;

using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

using TalvoNix;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Subscribes to InputController, the currency factory and the parent form in its constructor
	/// and removes those subscriptions in HDDispose, so every instance must be disposed to stop
	/// receiving those events.
	/// </summary>
	public class CostCategoryTreeController : DisposableBaseController
	{
		//column names in the datagrid
		public const string CostCategoryColumnName = "CostCategory";
		/// <summary>
		/// These names serve as DataTable column names, tree list field names, keys into
		/// ColumnCaptions and mColumnWidths, and the prefix of the "field@categoryUID" keys used
		/// for input locking.
		/// </summary>
		public const string UnitCostScale1ColumnName = "UnitCostScale1";
		public const string UnitCostScale2ColumnName = "UnitCostScale2";
		public const string UnitCostScale3ColumnName = "UnitCostScale3";
		public const string UnitCostColumnName = "UnitCost";
		public const string TotalCostColumnName = "TotalCost";
		public const string SubjectCostColumnName = "SubjectCost";
		public const string RateColumnName = "Rate";
		public const string IsPercentColumnName = "IsPercent";

		/// <summary>
		/// Default widths; SetColumnWidth rejects any width below these values.
		/// </summary>
		private const int CategoryWidth = 200;
		private const int CostWidth = 70;
		private const int RateWidth = 70;
		private const int DriverWidth = 35;

		#region Fields
		/// <summary>
		/// Only keys placed here by the constructor can be changed later, because SetColumnCaption
		/// and SetColumnCaptionValueAtKey ignore unknown names. IsPercentColumnName never gets an
		/// entry, so its caption lookup yields null.
		/// </summary>
		private Hashtable ColumnCaptions { get; } = new Hashtable();

		/// <summary>
		/// Applies decimal precision and currency formatting to tree columns. AddColumn registers
		/// each column when it is created, and LoadCostTable registers the cost columns again with
		/// the common display currency on every load.
		/// </summary>
		private DecimalPrecisionController mDpController = new DecimalPrecisionController();
		private ICostChangedHandler mCostChangedHandler;

		private GetNodeDisplayValueEventHandler mNodeDisplayHandler;
		private GetCustomNodeCellStyleEventHandler mCellStyleHandler;
		private CellValueChangedEventHandler mCellValueChangedHandler;
		private FocusedNodeChangedEventHandler mFocusedNodeChangedHandler;
		private InputController.InputControlEventHandler mInputControlEventHandler;
		private InputController.InputStatusEventHandler mInputStatusChangedEventHandler;
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mCurrenciesUpdatedHandler;

		private CostTreeControl mTreeControl;
		private Job mJob;

		/// <summary>
		/// Widths that AddColumn applies; they start equal to mDefaultColumnWidths and change only
		/// through SetColumnWidth. Columns are created once, so widths set after the first
		/// SetCostItems call do not reach the tree.
		/// </summary>
		private Dictionary<string, int> mColumnWidths = new Dictionary<string, int>()
		{
			{ CostCategoryColumnName, CategoryWidth },
			{ UnitCostScale1ColumnName, CostWidth },
			{ UnitCostScale2ColumnName, CostWidth },
			{ UnitCostScale3ColumnName, CostWidth },
			{ UnitCostColumnName, CostWidth },
			{ TotalCostColumnName, CostWidth },
			{ SubjectCostColumnName, CostWidth },
			{ RateColumnName, RateWidth },
			{ IsPercentColumnName, DriverWidth }
		};

		/// <summary>
		/// Built once by the first SetCostItemsWork, which fixes its column set from the Show*
		/// flags at that moment. ClearRowCosts and LoadCostTable later index columns by the same
		/// flags, so the flags must keep those values.
		/// </summary>
		private DataTable mCostTable;
		/// <summary>
		/// Replaced on every SetCostItemsWork; becomes an empty list when null is passed.
		/// </summary>
		private List<ICostItem> mCostItems;

		/// <summary>
		/// Re-entrancy guard for HandleCellValueChanged while the change handler is running.
		/// </summary>
		private bool mHandlingCostChanged = false;
		/// <summary>
		/// True when more than one cost item is shown; the tree is then disabled unless
		/// IsEnabledWhenMultiselect is set.
		/// </summary>
		private bool mIsMultiSelect = false;
		/// <summary>
		/// Snapshot of the columns that were editable when a top-level node was first focused. It
		/// is used to make them editable again when focus moves to a lower node, and
		/// SetColumnReadOnly keeps it in step with later changes.
		/// </summary>
		private HashSet<string> mEditableColumnNames;
		private static readonly Dictionary<string, int> mDefaultColumnWidths = new Dictionary<string, int>()
		{
			{ CostCategoryColumnName, CategoryWidth },
			{ UnitCostScale1ColumnName, CostWidth },
			{ UnitCostScale2ColumnName, CostWidth },
			{ UnitCostScale3ColumnName, CostWidth },
			{ UnitCostColumnName, CostWidth },
			{ TotalCostColumnName, CostWidth },
			{ SubjectCostColumnName, CostWidth },
			{ RateColumnName, RateWidth },
			{ IsPercentColumnName, DriverWidth }
		};

		/// <summary>
		/// Taken from the tree control at construction, so the control must already sit on a form;
		/// otherwise FindForm returns null and the VisibleChanged subscription throws.
		/// </summary>
		private Form mParentForm;
		/// <summary>
		/// Parent form name and control name joined with a dot, e.g. "JobForm.costTree"; this is
		/// the key for the saved tree layout and custom captions.
		/// </summary>
		private string mTreeLayoutKey;

		private bool mIsReadOnly;

		/// <summary>
		/// For each scale, the billing-rate driver shared by all shown items, or the enum default
		/// when they differ. HandleCustomNodeCellEdit compares rows against it.
		/// </summary>
		private BillingInfoDrivers[] mActiveBillingRateDrivers;
		/// <summary>
		/// For each scale, the UIDs of rows where at least one item reports a delta value.
		/// CostSummaryGetCustomNodeCellStyle reads these sets to tint cells.
		/// </summary>
		private HashSet<int>[] mIsDeltaRowIDs;
		#endregion

		#region Constructors
		/// <summary>
		/// Editable controller with no change handler and the default captions.
		/// </summary>
		public CostCategoryTreeController(Job job, CostTreeControl treeControl)
			: this(job, treeControl, null)
		{
		}

		public CostCategoryTreeController(Job job, CostTreeControl treeControl, ICostChangedHandler costChangedHandler)
			: this(job, treeControl, costChangedHandler, false, null)
		{
		}

		/// <summary>
		/// Editable controller whose captions are overridden from columnCaptions where the keys
		/// match.
		/// </summary>
		public CostCategoryTreeController(Job job, CostTreeControl treeControl, ICostChangedHandler costChangedHandler,
			Hashtable columnCaptions)
			: this(job, treeControl, costChangedHandler, false, columnCaptions)
		{
		}

        /// <summary>
        /// Sets the Show* defaults, which show unit costs by scale only. Callers can change them
        /// after construction but must do so before the first SetCostItems.
        /// </summary>
        public CostCategoryTreeController(Job job, CostTreeControl treeControl, ICostChangedHandler costChangedHandler, 
			bool isReadOnly, Hashtable columnCaptions = null)
        {
			mIsReadOnly = isReadOnly;
            mTreeControl = treeControl;
			mJob = job;

            ShowUnitCosts = true;
            ShowTotalCosts = false;
            ShowScales = true;
            ShowRates = false;
            ShowSubjectCosts = false;
            IsTopLevelNodeEditable = false;
            IsEnabledWhenMultiselect = false;

			// Handlers are stored in fields so that the same delegate instances can later be
			// detached from the events.
			mCellValueChangedHandler = HandleCellValueChanged;
			mInputControlEventHandler = HandleInputControlInfoRequested;
			mInputStatusChangedEventHandler = HandleInputStatusChanged;
			mCostChangedHandler = costChangedHandler;
			mCurrenciesUpdatedHandler = HandleCurrenciesUpdated;

			// Process-wide subscriptions that stay in place until HDDispose removes them.
			InputController.Instance.InputControlInfoRequested += mInputControlEventHandler;
			InputController.Instance.InputStatusChanged += mInputStatusChangedEventHandler;
			CurrencyFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, mCurrenciesUpdatedHandler);

			// Default captions. IsPercentColumnName gets none, so its column shows the header
			// image set in SetCostItemsWork.
			ColumnCaptions[CostCategoryColumnName] = UIContent.CostCategory;
			ColumnCaptions[UnitCostScale1ColumnName] = UIContent.CostCategoryTreeControllerCaptionScale1;
			ColumnCaptions[UnitCostScale2ColumnName] = UIContent.CostCategoryTreeControllerCaptionScale2;
			ColumnCaptions[UnitCostScale3ColumnName] = UIContent.CostCategoryTreeControllerCaptionScale3;
			ColumnCaptions[UnitCostColumnName] = UIContent.CostCategoryTreeControllerCaptionUnitCost;
			ColumnCaptions[TotalCostColumnName] = UIContent.CostCategoryTreeControllerCaptionTotalCostShort;
			ColumnCaptions[SubjectCostColumnName] = UIContent.CostCategoryTreeControllerCaptionSubjectCost;
			ColumnCaptions[RateColumnName] = UIContent.CostCategoryTreeControllerCaptionRate;

			// Entries in columnCaptions override defaults only for keys already present; other
			// keys are ignored.
			if (columnCaptions != null)
			{
				SetColumnCaptionsFromCollection(columnCaptions);
			}

			// TreeListControl fires a Load event when the user reduces its Columns collection.
			// So the controller should capture its own column information before that happens -
			// i.e. when the parent form is closed. FormClosed event doesn't work (it fires after
			// the layout load) - using FormClosing doesn't seem to work either.
			mParentForm = mTreeControl.FindForm();
			// HandleParentFormVisibleChanged saves the tree layout as soon as the form stops being
			// visible.
			mParentForm.VisibleChanged += HandleParentFormVisibleChanged;

			// because of the above, we will resize appropriately in SetCostItemsWork
			mTreeLayoutKey = mParentForm.Name + "." + mTreeControl.Name;

			// resource contains -- on mouse hover, the right or left arrow will appear in the confirm cell if the BR driver is active
			repositoryItemRightArrow = new RepositoryItemTextEdit();
			// Editor that HandleCustomNodeCellEdit swaps into a billing-rate row's scale cell when
			// that row's driver is the active one for the scale.
			repositoryItemRightArrow.ContextImageOptions.Image = Utility.GetImage("DriverRight.svg", true);
			repositoryItemIndicator = new RepositoryItemCheckEdit();
			// Check editor for the IsPercent column: unchecked and checked show the right and left
			// arrows, and the grayed state gets a 1x1 bitmap so it shows no arrow.
			repositoryItemIndicator.ImageOptions.ImageUnchecked = Utility.GetImage("DriverRight.svg", true);
			repositoryItemIndicator.ImageOptions.ImageChecked = Utility.GetImage("DriverLeft.svg", true);
			repositoryItemIndicator.ImageOptions.ImageGrayed = new Bitmap(1, 1);
			repositoryItemIndicator.CheckBoxOptions.Style = DevExpress.XtraEditors.Controls.CheckBoxStyle.SvgToggle1;

			// add the repository items to the tree list
			treeControl.treeListEx1.RepositoryItems.Add(repositoryItemRightArrow);
			// Both editors are registered with the tree list so that they can be used as column
			// editors and as per-cell custom editors.
			treeControl.treeListEx1.RepositoryItems.Add(repositoryItemIndicator);
        }
		#endregion


		#region Column Visibility Properties and Methods 

		/// <summary>
		/// Applies only to columns created afterwards, because AddColumn reads the caption once. A
		/// null caption is stored as an empty string.
		/// </summary>
		public void SetColumnCaption(string columnName, string columnCaption)
		{
			if (columnName != null && ColumnCaptions.Contains(columnName))
			{
				if (columnCaption == null)
				{
					columnCaption = string.Empty;
				}
				
				ColumnCaptions[columnName] = columnCaption;
			}
		}

		/// <summary>
		/// Returns null for any key without a string caption, such as IsPercentColumnName.
		/// </summary>
		private string GetColumnCaption(string columnName)
		{
			return ColumnCaptions[columnName] as string;
		}

		/// <summary>
		/// Example: with CostWidth 70, SetColumnWidth(TotalCostColumnName, 60) is ignored and 90 is
		/// stored. Unknown or null names are ignored as well.
		/// </summary>
		public void SetColumnWidth(string columnName, int columnWidth)
		{
			if (columnName != null && mColumnWidths.ContainsKey(columnName))
			{
				// Width of the column is not allowed to be less than default width
				int minColumnWidth = mDefaultColumnWidths[columnName];
				if (columnWidth >= minColumnWidth)
				{
					mColumnWidths[columnName] = columnWidth;
				}
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException for a name not in the map; AddColumn only passes the known
		/// constants.
		/// </summary>
		private int GetColumnWidth(string columnName)
		{
			return mColumnWidths[columnName];
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// When false, the tree is disabled while more than one cost item is shown.
		/// </summary>
		public bool IsEnabledWhenMultiselect { get; set; }

		public ICostChangedHandler CostChangedHandler
		{
			get { return mCostChangedHandler; }
			set { mCostChangedHandler = value; }
		}

		public bool ShowUnitCosts { get; set; }

		public bool ShowTotalCosts { get; set; }

		public bool ShowScales { get; set; }

		public bool ShowRates { get; set; }

		public bool ShowSubjectCosts { get; set; }

		/// <summary>
		/// When false, all columns of top-level category rows are read-only; see
		/// GetIsTopLevelColumnReadOnly.
		/// </summary>
		public bool IsTopLevelNodeEditable { get; set; }

		/// <summary>
		/// Adds three billing-rate rows at the root. The first SetCostItemsWork turns this off when
		/// the first item is not an IBillingRateItem.
		/// </summary>
		public bool ShowBillingRates { get; set; }

		/// <summary>
		/// Collects per-category and per-billing-row delta flags during LoadCostTable.
		/// </summary>
		public bool ShowDeltaInfo { get; set; }

		/// <summary>
		/// When ShowDeltaInfo is also set, cells of rows that hold a delta value get the adjustment
		/// color.
		/// </summary>
		public bool DeltaInfoIsVisible { get; set; }

		public bool HasSomeDelta { get; private set; }

		#endregion

		#region Public Methods
		/// <summary>
		/// May be called from any thread. Off the GUI thread the work is queued with BeginInvoke,
		/// so the tree may not be updated yet when this returns.
		/// </summary>
		public void SetCostItems(IList costItems)
		{
			if (!IsHDDisposed)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke((Action<IList>)SetCostItemsWork, costItems);
				}
				else
				{
					SetCostItemsWork(costItems);
				}
			}
		}

		/// <summary>
		/// Reloads the values for the current items without changing columns or subscriptions. It
		/// is also called by the currency handler, which may run off the GUI thread.
		/// </summary>
		public void DisplayCosts()
		{
			if (!IsHDDisposed)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke((Action<bool>)DisplayCostsWork, true);
				}
				else
				{
					DisplayCostsWork(true);
				}
			}
		}
		#endregion

		#region Work Methods
		/// <summary>
		/// On the first call it builds the table and columns, sets the data source and tries to
		/// restore a saved layout. On every call it stores the items, recomputes column visibility,
		/// subscribes the tree events once, reloads values, and reapplies the read-only rules for
		/// the focused node.
		/// </summary>
		private void SetCostItemsWork(IList costItems)
		{
			if (!IsHDDisposed)
			{
				// when this happens, sometimes the editor focus gets messed up. commit the editing before feeling like 
				// we have entered a new state
				if (TreeListControl.ActiveEditor != null && TreeListControl.ActiveEditor.IsModified)
				{
					TreeListControl.CloseEditor();
				}

				// set the current cost item
				mCostItems = new List<ICostItem>();
				if (costItems != null)
				{
					mCostItems.AddRange(costItems.Cast<ICostItem>());
				}
				// Example: a list with two items sets mIsMultiSelect to true; a null list or a
				// list with one item sets it to false.
				mIsMultiSelect = costItems != null && costItems.Count > 1;

				bool resizeColumns = false;

				// Column creation order here must match the data columns from CreateCostTable,
				// since each tree column binds to the field of the same name.
				if (this.mCostTable == null)
				{
					this.CreateCostTable();
					// The category column is always read-only; a null editor makes AddColumn use
					// the read-only repository item.
					AddColumn(CostCategoryColumnName, null, FieldFormat.Text, true);

					if (ShowUnitCosts)
					{
						if (ShowScales)
						{
							// Cost columns are editable unless the whole controller is read-only.
							AddColumn(UnitCostScale1ColumnName, mTreeControl.repositoryItemAmounts, FieldFormat.Currency, mIsReadOnly);
							AddColumn(UnitCostScale2ColumnName, mTreeControl.repositoryItemAmounts, FieldFormat.Currency, mIsReadOnly);
							AddColumn(UnitCostScale3ColumnName, mTreeControl.repositoryItemAmounts, FieldFormat.Currency, mIsReadOnly);
						}
						else
						{
							AddColumn(UnitCostColumnName, mTreeControl.repositoryItemAmounts, FieldFormat.Currency, mIsReadOnly);
						}
					}

					if (ShowSubjectCosts)
					{
						// Subject costs are always read-only.
						AddColumn(SubjectCostColumnName, mTreeControl.repositoryItemReadOnly, FieldFormat.Currency, true);
					}

					if (ShowRates)
					{
						AddColumn(RateColumnName, mTreeControl.repositoryItemPercents, FieldFormat.Percent, mIsReadOnly);
						// Replaces the editor AddColumn assigned with the arrow check editor built
						// in the constructor, and uses an image instead of a caption in the column
						// header.
						AddColumn(IsPercentColumnName, mTreeControl.repositoryItemIsPercent, FieldFormat.Text, true);
						TreeListControl.Columns[IsPercentColumnName].ColumnEdit = repositoryItemIndicator;
						TreeListControl.Columns[IsPercentColumnName].ImageOptions.Image = (Image)ImageUtility.GetImage("DriverLeftRight.svg", new Size(24, 24), true);
						TreeListControl.Columns[IsPercentColumnName].ImageOptions.Alignment = StringAlignment.Center;
					}

					if (ShowTotalCosts)
					{
						AddColumn(TotalCostColumnName, mTreeControl.repositoryItemAmounts, FieldFormat.Currency, mIsReadOnly);
					}

					if (ShowBillingRates)
					{
						// Only the first item is checked, and ShowBillingRates stays on when the
						// list is empty.
						if (mCostItems.Count > 0 && !(mCostItems[0] is IBillingRateItem))
						{
							ShowBillingRates = false;
						}
					}

					// Make sure the key field and the parent key field are set appropriately
					TreeListControl.ParentFieldName = "ParentUID";
					TreeListControl.KeyFieldName = "CostCategoryUID";
					TreeListControl.RootValue = -1;

					// Set the data source
					TreeListControl.DataSource = mCostTable;
					TreeListControl.OptionsView.ShowIndicator = false;

					// hide the rate is percent column from the customization dialog
					TreeListControl.InitCustomCaptions(mTreeLayoutKey, new string[] { IsPercentColumnName });
					// store whether or not the tree list was initialized with a custom layout
					resizeColumns = !TreeListControl.InitLayout(mTreeLayoutKey);
				}

				// Runs on every call, because the number of scales can differ between one item set
				// and the next.
				SetTreeListColumnVisibility(costItems);

				// A null mNodeDisplayHandler marks that the tree events are not yet attached, so
				// they are attached once. CustomNodeCellEdit is attached only if ShowBillingRates
				// is still on at that point.
				if (mNodeDisplayHandler == null)
				{
					mNodeDisplayHandler = TreeListGetNodeDisplayValue;
					mCellStyleHandler = CostSummaryGetCustomNodeCellStyle;
					mCellValueChangedHandler = HandleCellValueChanged;
					mFocusedNodeChangedHandler = TreeListFocusedNodeChanged;

					TreeListControl.GetNodeDisplayValue += mNodeDisplayHandler;
					TreeListControl.NodeCellStyle += mCellStyleHandler;
					TreeListControl.FocusedNodeChanged += mFocusedNodeChangedHandler;
					if (ShowBillingRates)
					{
						TreeListControl.CustomNodeCellEdit += HandleCustomNodeCellEdit;
					}
				}

				// Always expands the first node after loading.
				DisplayCostsWork(true);

				TreeListControl.Enabled = (!mIsMultiSelect || IsEnabledWhenMultiselect);

				// Null arguments are accepted because TreeListFocusedNodeChanged reads only
				// FocusedNode and FocusedColumn.
				TreeListFocusedNodeChanged(this, null);

				if (resizeColumns)
				{
					TreeListControl.BestFitColumns();
				}
			}
		}

		/// <summary>
		/// Billing-rate rows are the rows without a CostCategory instance. For such a row, a scale
		/// column shows the arrow editor when the row's driver equals the driver that all items
		/// share for that scale. Example: field UnitCostScale2 gives scale 2, which is compared
		/// with mActiveBillingRateDrivers[1]. GetScale returns 0 for non-scale columns, so those
		/// cells are skipped.
		/// </summary>
		private void HandleCustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
		{
			if (!(e.Node["CostCategoryInstance"] is CostCategory))
			{
				int brScale = GetScale(e.Column.FieldName);
				if (brScale > 0)
				{
					// The length check covers the single-scale layout, where the array has one
					// entry and scales 2 and 3 would be out of range.
					if (mActiveBillingRateDrivers != null && mActiveBillingRateDrivers.Length >= brScale)
					{
						int brCatUid = (int)e.Node["CostCategoryUID"];
						if (BillingRateUtil.GetDriver(brCatUid) == mActiveBillingRateDrivers[brScale - 1])
						{
							e.RepositoryItem = repositoryItemRightArrow;
						}
					}
				}
			}
		}

		/// <summary>
		/// Hides every column except the category column, then shows columns again only when there
		/// are items. Scale 2 and 3 columns are shown only when every item has at least three
		/// scales. Example: items with 3 and 1 scales leave only scale 1 of the unit costs visible.
		/// With no items, only the category column is visible.
		/// </summary>
		private void SetTreeListColumnVisibility(IList costItems)
		{
			TreeListColumn focusedColumn = FocusedColumn;
			bool editorIsOpen = TreeListControl.ActiveEditor != null;

			TreeListControl.BeginUpdate();

			try
			{
				for (int colIndex = TreeListControl.Columns.Count - 1; colIndex >= 0; colIndex--)
				{
					TreeListColumn column = TreeListControl.Columns[colIndex];
					if (column.FieldName != CostCategoryColumnName)
					{
						SetColumnVisible(column.FieldName, false);
					}
				}

				SetColumnVisible(CostCategoryColumnName, true);

				if (costItems != null && costItems.Count > 0)
				{
					// Can't assume consistency of number of scales for all cost items, for now at least

					bool mandatoryScale3 = true;
					foreach (ICostItem costItem in costItems)
					{
						if (costItem.GetNumberOfScales() < 3)
						{
							mandatoryScale3 = false;
							break;
						}
					}

					for (int colIndex = 0; colIndex < TreeListControl.Columns.Count; colIndex++)
					{
						TreeListColumn column = TreeListControl.Columns[colIndex];
						if (column.FieldName != CostCategoryColumnName)
						{
							if (column.FieldName == UnitCostScale2ColumnName
								|| column.FieldName == UnitCostScale3ColumnName)
							{
								SetColumnVisible(column.FieldName, mandatoryScale3);
							}
							else
							{
								SetColumnVisible(column.FieldName, true);
							}
						}
					}

				}
			}

			finally
			{
				TreeListControl.EndUpdate();

				// Hiding columns can move focus, so the previously focused column is refocused
				// only if it is visible again.
				if (focusedColumn != null && focusedColumn.Visible)
				{
					TreeListControl.FocusedColumn = focusedColumn;
				}

				// Reopens the editor the user had open before the columns were toggled.
				if (editorIsOpen)
				{
					TreeListControl.ShowEditor();
				}
			}
		}

		/// <summary>
		/// CellValueChanged is detached while rows are written so that loading values is not
		/// reported to the change handler as user edits. With no items, every row's cost cells
		/// become DBNull, which the display handler shows as "none selected".
		/// </summary>
		private void DisplayCostsWork(bool expandFirstNode)
		{
			if (!this.IsHDDisposed)
			{
				// stop listening to CellValueChanged event
				TreeListControl.CellValueChanged -= this.mCellValueChangedHandler;

				// populate cost category table with cost rollups
				TreeListControl.BeginUpdate();
				// Suspends notifications and constraint checks for the bulk row updates until
				// EndLoadData.
				mCostTable.BeginLoadData();
				if (mCostItems == null || mCostItems.Count == 0)
				{
					foreach (DataRow row in mCostTable.Rows)
					{
						ClearRowCosts(row, true);
					}
				}
				else
				{
					LoadCostTable(mCostItems);
				}
				mCostTable.EndLoadData();
				TreeListControl.EndUpdate();

				// start listening to CellValueChanged event again
				TreeListControl.CellValueChanged += mCellValueChangedHandler;

				// begin by expanding the first node
				if (expandFirstNode && TreeListControl.Nodes.FirstNode != null)
				{
					TreeListControl.Nodes.FirstNode.Expanded = true;
				}
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Data columns mirror the tree columns SetCostItemsWork adds, plus the key, parent key and
		/// category object fields. One row is added per category in CostCategoryManager order, with
		/// the parent's UID or -1 for roots.
		/// </summary>
		private void CreateCostTable()
		{
			mCostTable = new DataTable("CostSummary");

			AddDataColumn("CostCategoryUID", typeof(int));
			AddDataColumn("ParentUID", typeof(int));
			AddDataColumn(CostCategoryColumnName, typeof(string));

			if (ShowUnitCosts)
			{
				if (ShowScales)
				{
					AddDataColumn(UnitCostScale1ColumnName, typeof(double));
					AddDataColumn(UnitCostScale2ColumnName, typeof(double));
					AddDataColumn(UnitCostScale3ColumnName, typeof(double));
				}
				else
				{
					AddDataColumn(UnitCostColumnName, typeof(double));
				}
			}

			if (ShowSubjectCosts)
			{
				AddDataColumn(SubjectCostColumnName, typeof(double));
			}

			if (ShowRates)
			{
				AddDataColumn(RateColumnName, typeof(double));
				AddDataColumn(IsPercentColumnName, typeof(bool));
			}

			if (ShowTotalCosts)
			{
				AddDataColumn(TotalCostColumnName, typeof(double));
			}

			// Holds the category object for category rows and null for billing-rate rows; the
			// handlers tell the two kinds apart with "as CostCategory".
			AddDataColumn("CostCategoryInstance", typeof(CostCategory));

			foreach (CostCategory cat in CostCategoryManager.CostCategories)
			{
				AddRow(mCostTable, cat.UID, (cat.Parent == null ? -1 : cat.Parent.UID), cat.Caption, cat);
			}

			// Billing-rate rows sit at the root and are identified only by their fixed
			// BillingRateUtil UIDs.
			if (ShowBillingRates)
			{
				AddRow(mCostTable, BillingRateUtil.CategoryID_BillingRate, -1, BillingRateUtil.GetCaption(BillingInfoDrivers.Rate), null);
				AddRow(mCostTable, BillingRateUtil.CategoryID_BillingRateMarkup, -1, BillingRateUtil.GetCaption(BillingInfoDrivers.MarkupAmount), null);
				AddRow(mCostTable, BillingRateUtil.CategoryID_BillingRateMarkupPercent, -1, BillingRateUtil.GetCaption(BillingInfoDrivers.MarkupPercent), null);
			}
		}

		/// <summary>
		/// Cost cells start at 0.0 rather than DBNull, so new rows show zeros until LoadCostTable
		/// runs.
		/// </summary>
		private DataRow AddRow(DataTable table, int uid, int parentUID, string caption, CostCategory category)
		{
			DataRow row = table.NewRow();
			row["CostCategoryUID"] = uid;
			row["ParentUID"] = parentUID;
			row[CostCategoryColumnName] = caption;
			row["CostCategoryInstance"] = category;
			ClearRowCosts(row, false);
			table.Rows.Add(row);
			return row;
		}

		/// <summary>
		/// With setNull true, cells become DBNull, which the display handler renders as "none
		/// selected" or variation text. The IsPercent cell is always set to false whatever setNull
		/// is.
		/// </summary>
		private void ClearRowCosts(DataRow row, bool setNull)
		{
			object value = setNull ? Convert.DBNull : 0.0;

			if (ShowUnitCosts)
			{
				if (ShowScales)
				{
					row[UnitCostScale1ColumnName] = value;
					row[UnitCostScale2ColumnName] = value;
					row[UnitCostScale3ColumnName] = value;
				}
				else
				{
					row[UnitCostColumnName] = value;
				}
			}

			if (ShowSubjectCosts)
			{
				row[SubjectCostColumnName] = value;
			}

			if (ShowRates)
			{
				row[RateColumnName] = value;
				row[IsPercentColumnName] = false;
			}

			if (ShowTotalCosts)
			{
				row[TotalCostColumnName] = value;
			}
		}

		/// <summary>
		/// Does nothing unless the table has rows and there is at least one item. It snapshots each
		/// item into CostItemData, picks the common display currency, formats the cost columns with
		/// it, and then fills each row with either the shared value or DBNull.
		/// </summary>
		private void LoadCostTable(IList<ICostItem> costItems)
		{
			if (mCostTable != null && mCostTable.Rows.Count > 0 && costItems != null && costItems.Count > 0)
			{
				List<CostItemData> datum = new List<CostItemData>();

				for (int k = 0; k < costItems.Count; k++)
				{
					datum.Add(GetCostItemData(costItems[k]));
				}

				CostItemData first = datum[0];
				ICurrency currency = datum[0].DisplayCurrency;

				// True when all items share one display currency. When false, every cost flag
				// below starts false, so every cost cell becomes DBNull. Example: two items in
				// different currencies show variation text in every cost cell, while rate and
				// IsPercent are still compared.
				bool breakOut = true;
				for (int k = 1; breakOut && k < datum.Count; k++)
				{
					if (!object.Equals(datum[k].DisplayCurrency, currency))
					{
						breakOut = false;
					}
				}

				if (!breakOut)
				{
					// A marker currency used only for column formatting when currencies differ.
					currency = CurrencyUtils.VariesCurrency;
				}

				// set column formatting

				if (ShowUnitCosts)
				{
					if (ShowScales)
					{
						// Registers the column again with the common currency, so values are
						// formatted in that currency. The rate column keeps the precision it got
						// in AddColumn.
						mDpController.AddTreeListColumn(TreeListControl.Columns.ColumnByFieldName(UnitCostScale1ColumnName),
							DecimalPrecision.CostSummary, FieldFormat.Currency, currency);
						mDpController.AddTreeListColumn(TreeListControl.Columns.ColumnByFieldName(UnitCostScale2ColumnName),
							DecimalPrecision.CostSummary, FieldFormat.Currency, currency);
						mDpController.AddTreeListColumn(TreeListControl.Columns.ColumnByFieldName(UnitCostScale3ColumnName),
							DecimalPrecision.CostSummary, FieldFormat.Currency, currency);
					}
					else
					{
						mDpController.AddTreeListColumn(TreeListControl.Columns.ColumnByFieldName(UnitCostColumnName),
							DecimalPrecision.CostSummary, FieldFormat.Currency, currency);
					}
				}

				if (ShowSubjectCosts)
				{
					mDpController.AddTreeListColumn(TreeListControl.Columns.ColumnByFieldName(SubjectCostColumnName),
						DecimalPrecision.Hours, FieldFormat.Currency, currency);
				}

				if (ShowTotalCosts)
				{
					mDpController.AddTreeListColumn(TreeListControl.Columns.ColumnByFieldName(TotalCostColumnName),
						DecimalPrecision.Hours, FieldFormat.Currency, currency);
				}

				// load data

				string[] fieldNames;
				if (ShowScales)
				{
					// fieldNames[scale - 1] is the column for a scale, and its length sets how
					// many scales are tracked for deltas and billing rates.
					fieldNames = new string[] { UnitCostScale1ColumnName, UnitCostScale2ColumnName, UnitCostScale3ColumnName };
				}
				else
				{
					fieldNames = new string[] { UnitCostColumnName };
				}
				int numScales = fieldNames.Length;

				// Rebuilt on every load. Its inner sets are created only when ShowDeltaInfo is on.
				mIsDeltaRowIDs = new HashSet<int>[numScales];

				foreach (DataRow row in mCostTable.Rows)
				{
					int scale;
					CostCategory cat = row["CostCategoryInstance"] as CostCategory;
					if (cat != null)	// original cost category
					{
						int index = cat.Index;
						// Each flag starts from breakOut and is cleared by the first item that
						// differs from the first item.
						bool isAllSameScale1 = breakOut;
						bool isAllSameScale2 = breakOut;
						bool isAllSameScale3 = breakOut;
						bool isAllSameCost = breakOut;
						bool isAllSameTotal = breakOut;
						bool isAllSameSubject = breakOut;
						// Rates and percent flags do not depend on currency, so they start true
						// regardless of breakOut.
						bool isAllSameIsPercent = true;
						bool isAllSameRate = true;

						double scale1 = first.GetScale1(index);
						double scale2 = first.GetScale2(index);
						double scale3 = first.GetScale3(index);
						double cost = first.GetUnitCost(index);
						double total = first.GetTotalCost(index);
						double subject = first.GetSubjectCost(index);
						bool isPercent = first.GetIsPercent(index);
						double rate = first.GetRate(index);

						// Stops early once every flag is false. Example: scale 1 values 5, 5, 7
						// clear isAllSameScale1 at k = 2, and that cell becomes DBNull.
						for (int k = 1; k < datum.Count && (isAllSameScale1 || isAllSameScale2 || isAllSameScale3 || isAllSameCost
							|| isAllSameTotal || isAllSameSubject || isAllSameIsPercent || isAllSameRate); k++)
						{
							CostItemData current = datum[k];
							if (ShowUnitCosts)
							{
								if (ShowScales)
								{
									if (isAllSameScale1)
									{
										// Exact double comparison, so values that differ only by
										// rounding count as different.
										if (current.GetScale1(index) != scale1)
										{
											isAllSameScale1 = false;
										}
									}
									if (isAllSameScale2)
									{
										if (current.GetScale2(index) != scale2)
										{
											isAllSameScale2 = false;
										}
									}
									if (isAllSameScale3)
									{
										if (current.GetScale3(index) != scale3)
										{
											isAllSameScale3 = false;
										}
									}
								}
								else if (isAllSameCost)
								{
									if (current.GetUnitCost(index) != cost)
									{
										isAllSameCost = false;
									}
								}
							}

							if (ShowSubjectCosts)
							{
								if (isAllSameSubject)
								{
									if (current.GetSubjectCost(index) != subject)
									{
										isAllSameSubject = false;
									}
								}
							}

							if (ShowRates)
							{
								if (isAllSameIsPercent)
								{
									if (current.GetIsPercent(index) != isPercent)
									{
										isAllSameIsPercent = false;
									}
								}

								if (isAllSameRate)
								{
									if (current.GetRate(index) != rate)
									{
										isAllSameRate = false;
									}
								}
							}

							if (ShowTotalCosts)
							{
								if (isAllSameTotal)
								{
									if (current.GetTotalCost(index) != total)
									{
										isAllSameTotal = false;
									}
								}
							}
						}

						if (ShowUnitCosts)
						{
							if (ShowScales)
							{
								// A value is stored when all items agree, DBNull when they do not.
								row[UnitCostScale1ColumnName] = (isAllSameScale1 ? (object)scale1 : Convert.DBNull);
								row[UnitCostScale2ColumnName] = (isAllSameScale2 ? (object)scale2 : Convert.DBNull);
								row[UnitCostScale3ColumnName] = (isAllSameScale3 ? (object)scale3 : Convert.DBNull);
							}
							else
							{
								row[UnitCostColumnName] = (isAllSameCost ? (object)cost : Convert.DBNull);
							}
						}

						if (ShowSubjectCosts)
						{
							row[SubjectCostColumnName] = (isAllSameSubject ? (object)subject : Convert.DBNull);
						}

						if (ShowRates)
						{
							row[IsPercentColumnName] = (isAllSameIsPercent ? (object)isPercent : Convert.DBNull);
							row[RateColumnName] = (isAllSameRate ? (object)rate : Convert.DBNull);
						}

						if (ShowTotalCosts)
						{
							row[TotalCostColumnName] = (isAllSameTotal ? (object)total : Convert.DBNull);
						}

						if (ShowDeltaInfo)
						{
							for (scale = 1; scale <= mIsDeltaRowIDs.Length; scale++)
							{
								if (mIsDeltaRowIDs[scale - 1] == null)
								{
									mIsDeltaRowIDs[scale - 1] = new HashSet<int>();
								}

								// A cell is marked when any item flags it. ValuesAreDelta is
								// filled only for IDeltaCosts items, so with ShowDeltaInfo on
								// every item must implement IDeltaCosts.
								if (datum.Any(d => d.ValuesAreDelta[scale - 1][cat.Index]))
								{
									mIsDeltaRowIDs[scale - 1].Add(cat.UID);
								}
							}
						}
					}
					else if (ShowBillingRates)
					{
						// Billing-rate rows: for each scale, the value is shown only when every
						// item has the same one.
						mActiveBillingRateDrivers = new BillingInfoDrivers[numScales];
						int brCatUid = (int)row["CostCategoryUID"];
						for (scale = 1; scale <= numScales; scale++)
						{
							bool isRateSame = breakOut;
							double? actualValue = null;
							// Starts as DBNull and is rewritten after each item. Example: rates
							// 10, 10, 12 give 10, then 10, then DBNull when the third item
							// differs, and the loop ends there.
							row[fieldNames[scale - 1]] = Convert.DBNull;
							for (int k = 0; k < datum.Count && isRateSame; k++)
							{
								CostItemData current = datum[k];
								double val;
								switch (brCatUid)
								{
									case BillingRateUtil.CategoryID_BillingRate:
										val = current.BillingRates[scale - 1];
										break;

									case BillingRateUtil.CategoryID_BillingRateMarkup:
										val = current.BillingRateMarkups[scale - 1];
										break;

									case BillingRateUtil.CategoryID_BillingRateMarkupPercent:
										val = current.BillingRateMarkupPercents[scale - 1];
										break;

									default:
										val = 0;
										break;
								}
								if (isRateSame && actualValue != null)
								{
									isRateSame = val == actualValue.GetValueOrDefault();
								}
								actualValue = val;
								row[fieldNames[scale - 1]] = (isRateSame ? (object)val : Convert.DBNull);
							}
						}
					}
				}

				// After all rows are filled, records for each scale the driver shared by all
				// items, which HandleCustomNodeCellEdit uses.
				if (ShowBillingRates)
				{
					mActiveBillingRateDrivers = new BillingInfoDrivers[numScales];
					for (int scale = 1; scale <= numScales; scale++)
					{
						bool isRateSame = breakOut;
						BillingInfoDrivers? actualValue = null;
						for (int k = 0; k < datum.Count && isRateSame; k++)
						{
							CostItemData current = datum[k];
							BillingInfoDrivers val = current.BillingRateDrivers[scale - 1];
							if (isRateSame && actualValue != null)
							{
								isRateSame = val == actualValue.GetValueOrDefault();
							}
							actualValue = val;
							// Falls back to the enum default as soon as two items disagree.
							mActiveBillingRateDrivers[scale - 1] = isRateSame ? val : default(BillingInfoDrivers);
						}
						if (ShowDeltaInfo)
						{
							// Adds billing-rate rows to the delta sets created in the category
							// loop above, which requires at least one category row to have been
							// processed.
							if (datum.Any(d => d.BillingRatesAreDelta[scale - 1]))
							{
								mIsDeltaRowIDs[scale - 1].Add(BillingRateUtil.CategoryID_BillingRate);
							}

							if (datum.Any(d => d.BillingRateMarkupsAreDelta[scale - 1]))
							{
								mIsDeltaRowIDs[scale - 1].Add(BillingRateUtil.CategoryID_BillingRateMarkup);
							}

							if (datum.Any(d => d.BillingRateMarkupPercentsAreDelta[scale - 1]))
							{
								mIsDeltaRowIDs[scale - 1].Add(BillingRateUtil.CategoryID_BillingRateMarkupPercent);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Snapshots an item using the controller's current Show* flags, so only the arrays the
		/// visible columns need are fetched.
		/// </summary>
		private CostItemData GetCostItemData(ICostItem costItem)
		{
			return GetCostItemDataWork(mJob, costItem, ShowUnitCosts, ShowTotalCosts, ShowScales, ShowSubjectCosts, ShowRates);
		}

		/// <summary>
		/// Per-category arrays are indexed by CostCategory.Index, and billing arrays are indexed by
		/// scale - 1. Total costs are also fetched when unit costs are hidden. Getters on
		/// CostItemData return 0 or false for arrays left null, so absent data compares equal
		/// across items.
		/// </summary>
		private static CostItemData GetCostItemDataWork(Job job, ICostItem costItem, bool showUnitCosts, bool showTotalCosts,
			bool showScales, bool showSubjectCosts, bool showRates)
		{
			CostItemData data = new CostItemData();

			if (showUnitCosts & showScales)
			{
				data.Scales1 = costItem.GetDisplayedUnitCosts(1);
				data.Scales2 = costItem.GetDisplayedUnitCosts(2);
				data.Scales3 = costItem.GetDisplayedUnitCosts(3);
			}
			if (showUnitCosts && !showScales)
			{
				data.UnitCosts = costItem.GetDisplayedUnitCosts(-1);
			}

			if (!showUnitCosts || showTotalCosts)
			{
				data.TotalCosts = costItem.GetDisplayedTotalCosts(-1);
			}

			if (costItem is IRateDrivenCostItem)
			{
				if (showSubjectCosts)
				{
					data.SubjectCosts = ((IRateDrivenCostItem)costItem).GetDisplayedSubjectCosts();
				}

				if (showRates)
				{
					data.IsPercents = ((IRateDrivenCostItem)costItem).GetIsPercents();
					data.Rates = ((IRateDrivenCostItem)costItem).GetPercents();
				}
			}

			data.DisplayCurrency = costItem.DisplayedCurrency;

			IBillingRateItem billingRateItem = costItem as IBillingRateItem;
			// One scale when scales are hidden, matching the single fieldNames entry LoadCostTable
			// uses.
			int numScales = showScales ? 3 : 1;
			if (billingRateItem != null)
			{
				int[] scaleValues = Enumerable.Range(1, numScales).ToArray();
				data.BillingRateDrivers = scaleValues.Select(s => billingRateItem.GetBillingInfoDriver(s)).ToArray();
				data.BillingRates = scaleValues.Select(s => CurrencyValue.GetDisplayValue(billingRateItem.GetBillingRate(s).DisplayValue, data.DisplayCurrency)).ToArray();
				data.BillingRateMarkups = scaleValues.Select(s => CurrencyValue.GetDisplayValue(billingRateItem.GetBillingRateMarkup(s).DisplayValue, data.DisplayCurrency)).ToArray();
				data.BillingRateMarkupPercents = scaleValues.Select(s => billingRateItem.GetBillingRateMarkupPercent(s)).ToArray();

				data.BillingRatesAreDelta = scaleValues.Select(s => billingRateItem.GetBillingRateFieldIsDelta(s, BillingInfoDrivers.Rate)).ToArray();
				data.BillingRateMarkupsAreDelta = scaleValues.Select(s => billingRateItem.GetBillingRateFieldIsDelta(s, BillingInfoDrivers.MarkupAmount)).ToArray();
				data.BillingRateMarkupPercentsAreDelta = scaleValues.Select(s => billingRateItem.GetBillingRateFieldIsDelta(s, BillingInfoDrivers.MarkupPercent)).ToArray();
			}

			// Builds one flag per scale and per category index, for all NumberOfCostCategories
			// categories.
			if (costItem is IDeltaCosts deltaItem)
			{
				data.ValuesAreDelta = new bool[numScales][];
				for (int scale = 1; scale <= numScales; scale++)
				{
					data.ValuesAreDelta[scale - 1] = new bool[CostCategoryManager.NumberOfCostCategories];
					for (int catIndex = 0; catIndex < CostCategoryManager.NumberOfCostCategories; catIndex++)
					{
						data.ValuesAreDelta[scale - 1][catIndex] = deltaItem.GetCostCategoryIsDelta(scale, catIndex);
					}
				}
			}

			// Falls back to the job's display currency so that LoadCostTable compares a non-null
			// currency for items that report none.
			if (data.DisplayCurrency == null)
			{
				data.DisplayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(job, true);
			}

			return data;
		}

		/// <summary>
		/// Finds the currency the tree is shown in: the job's display currency, or else the one
		/// shared by all BusinessObject items; items that are not BusinessObject are skipped. The
		/// tree is redrawn only when an update changed the format of that currency. It goes through
		/// DisplayCosts, which handles calls from other threads.
		/// </summary>
		private void HandleCurrenciesUpdated(BusinessObjectsUpdatedEventArgs e)
		{
			if (mCostItems != null && mCostItems.Count > 0)
			{
				// Obtain display currency of job for this tree
				Currency displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob);

				if (displayCurrency == null)
				{
					// If job does not have display currency, find the common display currency among cost items
					Currency costItemDisplayCurrency = null;
					foreach (ICostItem costItem in mCostItems)
					{
						if (costItem is BusinessObject)
						{
							if (costItemDisplayCurrency == null)
							{
								costItemDisplayCurrency = (Currency)((BusinessObject)costItem).DisplayedCurrency;
							}
							else if (object.Equals(costItemDisplayCurrency, ((BusinessObject)costItem).DisplayedCurrency) == false)
							{
								// Display currency of each cost item is not same for all cost items
								costItemDisplayCurrency = null;
								break;
							}
						}
					}

					if (costItemDisplayCurrency != null)
					{
						displayCurrency = costItemDisplayCurrency;
					}
				}

				if (displayCurrency != null)
				{
					bool currencyFormatIsChanged = false;
					// One matching updated currency is enough to trigger a redraw.
					foreach (BusinessObjectUpdatedEventArgs updatedArgs in e.UpdatedArgsList)
					{
						if (CurrencyFactory.IsCurrencyFormatChanged(updatedArgs))
						{
							if (displayCurrency.Equals(updatedArgs.UpdatedObject))
							{
								currencyFormatIsChanged = true;
								break;
							}
						}
					}

					if (currencyFormatIsChanged)
					{
						DisplayCosts();
					}
				}
			}
		}

		/// <summary>
		/// Adds a column of the given type to mCostTable and returns it.
		/// </summary>
		private DataColumn AddDataColumn(string columnName, Type type)
		{
			DataColumn dc = new DataColumn(columnName, type);
			mCostTable.Columns.Add(dc);
			return dc;
		}

		/// <summary>
		/// Appends a visible column at the end and gives it its caption and width. Precision is
		/// Hours for totals and subject costs, ShortPercent for the rate column and CostSummary
		/// otherwise. Moving, sorting and the customization form are turned off for every column.
		/// </summary>
		private TreeListColumn AddColumn(string fieldName, RepositoryItem editor, FieldFormat fType, bool isReadOnly)
		{
			TreeListColumn tlc = TreeListControl.Columns.AddField(fieldName);
			tlc.Caption = GetColumnCaption(fieldName);

			if (editor == null)
			{
				tlc.ColumnEdit = mTreeControl.repositoryItemReadOnly;
			}
			else
			{
				tlc.ColumnEdit = editor;
			}

			tlc.VisibleIndex = TreeListControl.Columns.Count;

			if (fieldName == TotalCostColumnName || fieldName == SubjectCostColumnName)
			{
				mDpController.AddTreeListColumn(tlc, DecimalPrecision.Hours, fType);
			}
			else if (fieldName == RateColumnName)
			{
				mDpController.AddTreeListColumn(tlc, DecimalPrecision.ShortPercent, fType);
			}
			else
			{
				mDpController.AddTreeListColumn(tlc, DecimalPrecision.CostSummary, fType);
			}

			tlc.OptionsColumn.AllowMove = false;
			tlc.OptionsColumn.AllowMoveToCustomizationForm = false;
			tlc.OptionsColumn.AllowSort = false;
			tlc.OptionsColumn.ShowInCustomizationForm = false;
			tlc.Width = GetColumnWidth(fieldName);

			if (isReadOnly)
			{
				// Read-only is set through TreeListEx rather than directly on the column options.
				TreeListEx.SetColumnReadOnly(tlc, true);
			}

			return tlc;
		}

		/// <summary>
		/// Forwards a user edit to the change handler. It is ignored on the business-object thread,
		/// with no handler, with no focus, or during a nested call. The scale comes from the
		/// focused column and is 0 for columns that are not unit-cost columns. The text is parsed
		/// with currency style and the column's format provider; for example "$1,234.50" under an
		/// en-US format gives 1234.5.
		/// </summary>
		private void HandleCellValueChanged(object sender, CellValueChangedEventArgs args)
		{
			if (!BusinessObjectFactory.IsBusinessObjectThread &&
				CostChangedHandler != null && FocusedColumn != null && FocusedNode != null && !mHandlingCostChanged &&
				!IsHDDisposed)
			{
				int scale = GetScale(FocusedColumn.FieldName);
				IFormatProvider formatProvider = null;
				if (args.Column.Format != null)
				{
					formatProvider = args.Column.Format.Format;
				}
				double value = NumberParser.ParseDouble(args.Value.ToString(), formatProvider, System.Globalization.NumberStyles.Currency);

				// Prevents a CellValueChanged raised while the change handler runs from sending a
				// second notification.
				mHandlingCostChanged = true;
				try
				{
					// Category rows report the CostCategory object, while billing-rate rows report
					// only their UID.
					CostCategory category = FocusedNode["CostCategoryInstance"] as CostCategory;
					if (category != null)
					{
						CostChangedHandler.HandleCostChanged(this, new CostChangedEventArgs(scale, category, FocusedColumn.FieldName, value));
					}
					else
					{
						int catUID = (int)FocusedNode["CostCategoryUID"];
						CostChangedHandler.HandleCostChanged(this, new CostChangedEventArgs(scale, catUID, FocusedColumn.FieldName, value));
					}
				}
				finally
				{
					mHandlingCostChanged = false;
				}
			}
		}

		/// <summary>
		/// For a top-level category, records once which columns are editable, then applies
		/// GetIsTopLevelColumnReadOnly to each column. For any other node, it makes the recorded
		/// columns editable again and then locks each column whose "field@UID" key is input-locked
		/// for the current items. Billing-rate rows get the restore step but no lock check.
		/// </summary>
		private void TreeListFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
		{
			if (!IsHDDisposed)
			{
				if (FocusedNode != null)
				{
					CostCategory category = FocusedNode["CostCategoryInstance"] as CostCategory;

					if (category != null && category.Parent == null)
					{
						if (mEditableColumnNames == null)
						{
							mEditableColumnNames = new HashSet<string>();
							foreach (TreeListColumn column in TreeListControl.Columns)
							{
								if (!column.ReadOnly)
								{
									mEditableColumnNames.Add(column.FieldName);
								}
							}
						}

						foreach (TreeListColumn column in TreeListControl.Columns)
						{
							TreeListEx.SetColumnReadOnly(column, GetIsTopLevelColumnReadOnly(column, category));
						}
					}
					else
					{
						if (mEditableColumnNames != null)
						{
							foreach (TreeListColumn column in TreeListControl.Columns)
							{
								if (mEditableColumnNames.Contains(column.FieldName))
								{
									TreeListEx.SetColumnReadOnly(column, false);
								}
							}
						}

						if (mCostItems != null && category != null)
						{
							int catUID = category.UID;
							foreach (TreeListColumn column in TreeListControl.Columns)
							{
								string colName = column.FieldName + "@" + catUID.ToString();
								if (InputController.Instance.IsInputLocked((IEnumerable)mCostItems, colName))
								{
									TreeListEx.SetColumnReadOnly(column, true);
								}
							}
						}
					}
				}

				// sometimes the editor gets thown off track
				if (FocusedColumn != null && FocusedColumn.ReadOnly && TreeListControl.ActiveEditor != null)
				{
					TreeListControl.HideEditor();
				}
			}
		}

		/// <summary>
		/// A column is read-only when the controller is read-only or top-level rows are not
		/// editable, and otherwise when its key is input-locked. If neither applies, only the rate
		/// column is editable by default, and IsTopLevelColumnReadOnly subscribers may change that.
		/// Example: editable top level, no lock, no subscriber gives an editable Rate column and a
		/// read-only UnitCostScale1 column.
		/// </summary>
		private bool GetIsTopLevelColumnReadOnly(TreeListColumn column, CostCategory category)
		{
			bool isReadOnly = mIsReadOnly || !IsTopLevelNodeEditable;

			if (!isReadOnly && mCostItems != null)
			{
				string key = string.Format("{0}@{1}", column.FieldName, category.UID);
				isReadOnly = InputController.Instance.IsInputLocked((IEnumerable)mCostItems, key);
			}

			if (!isReadOnly)
			{
				if (IsTopLevelColumnReadOnly != null)
				{
					IsTopLevelColumnReadOnlyEventArgs readOnlyArgs = new IsTopLevelColumnReadOnlyEventArgs(column);
					readOnlyArgs.IsReadOnly = column.FieldName != RateColumnName;
					IsTopLevelColumnReadOnly(this, readOnlyArgs);
					isReadOnly = readOnlyArgs.IsReadOnly;
				}
				else
				{
					isReadOnly = column.FieldName != RateColumnName;
				}
			}

			return isReadOnly;
		}

		/// <summary>
		/// False for billing-rate rows and for an unfocused tree.
		/// </summary>
		private bool IsTopLevelNodeFocused
		{
			get
			{
				if (FocusedNode != null)
				{
					CostCategory cat;
					if ((cat = FocusedNode["CostCategoryInstance"] as CostCategory) != null)
					{
						return cat.Parent == null;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Does nothing for a field name that has no tree column.
		/// </summary>
		public void SetColumnVisible(string fieldName, bool isVisible)
		{
			TreeListColumn column = TreeListControl.Columns[fieldName];
			if (column != null)
			{
				column.Visible = isVisible;
			}
		}

		public void SetColumnReadOnly(string fieldName, bool isReadOnly)
		{
			TreeListColumn column = TreeListControl.Columns[fieldName];
			if (column != null)
			{
				SetColumnReadOnly(column, isReadOnly);
			}
		}

		/// <summary>
		/// Making a column read-only always applies. Making it editable applies only when the
		/// controller is editable and the focused node is not top-level, or top-level rows are
		/// editable. mEditableColumnNames is updated too, so the next focus change keeps the
		/// setting.
		/// </summary>
		public void SetColumnReadOnly(TreeListColumn column, bool isReadOnly)
		{
			if (isReadOnly || (!mIsReadOnly && (!IsTopLevelNodeFocused || IsTopLevelNodeEditable)))
			{
				TreeListEx.SetColumnReadOnly(column, isReadOnly);
				if (mEditableColumnNames != null)
				{
					if (column.ReadOnly)
					{
						mEditableColumnNames.Remove(column.FieldName);
					}
					else
					{
						mEditableColumnNames.Add(column.FieldName);
					}
				}
			}
		}

		/// <summary>
		/// Replaces DBNull with variation text when several items are shown and with "none
		/// selected" otherwise. The IsPercent cell is blanked for parent categories and
		/// billing-rate rows. Infinite or NaN values show as 0 in "F2" form, and the markup-percent
		/// billing row is formatted as a percent.
		/// </summary>
		private void TreeListGetNodeDisplayValue(object sender, GetNodeDisplayValueEventArgs e)
		{
			string colName = e.Column.FieldName;

			switch (colName)
			{
				case IsPercentColumnName:
					CostCategory cat = e.Node["CostCategoryInstance"] as CostCategory;
					if (cat == null || cat.HasChildren)
					{
						e.Value = null;
					}
					else if (e.Value == null || Convert.IsDBNull(e.Value))
					{
						if (mCostItems != null && mCostItems.Count > 1)
						{
							e.Value = Variation.VariationText;
						}
						else
						{
							e.Value = UIContent.CostCategoryTreeControllerNoneSelected;
						}
					}
					break;

				case UnitCostScale1ColumnName:
				case UnitCostScale2ColumnName:
				case UnitCostScale3ColumnName:
				case UnitCostColumnName:
				case TotalCostColumnName:
				case SubjectCostColumnName:
				case RateColumnName:
					if (e.Value == null || Convert.IsDBNull(e.Value))
					{
						if (mCostItems != null && mCostItems.Count > 1)
						{
							e.Value = Variation.VariationText;
						}
						else
						{
							e.Value = UIContent.CostCategoryTreeControllerNoneSelected;
						}
					}
					else if (e.Value is double)
					{
						double val = (double)e.Value;
						if (double.IsInfinity(val) || double.IsNaN(val))
						{
							e.Value = (0d).ToString("F2");
						}
						// format for percentage-based markups in billing rates
						else if (ShowBillingRates && (int)e.Node["CostCategoryUID"] == BillingRateUtil.CategoryID_BillingRateMarkupPercent)
						{
							e.Value = DecimalPrecisionController.FormatValue(DecimalPrecision.ShortPercent, FieldFormat.Percent, (ICurrency)null, val);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Tints only scale columns, because GetScale returns 0 for the others. Nothing is tinted
		/// while the tree is updating.
		/// </summary>
		private void CostSummaryGetCustomNodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
		{
			if (ShowDeltaInfo && DeltaInfoIsVisible && mIsDeltaRowIDs != null && !TreeListControl.IsUpdateInProgress)
			{
				int scale = GetScale(e.Column.FieldName);
				if (scale > 0)
				{
					if (mIsDeltaRowIDs[scale - 1] != null)
					{
						int catUid = (int)e.Node["CostCategoryUID"];
						if (mIsDeltaRowIDs[scale - 1].Contains(catUid))
						{
							e.Appearance.BackColor = Variation.ColorADJ;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives InputController the "field@UID" key and a copy of the items for the focused cell.
		/// Per the existing comment, locked cells are reported even if the column is read-only. Any
		/// other cell is reported only when neither the column nor its editor is read-only, and is
		/// disabled otherwise.
		/// </summary>
		protected virtual void HandleInputControlInfoRequested(InputControlEventArgs e)
		{
			if (mTreeControl != null && e.Control == TreeListControl
				&& mCostItems != null && mCostItems.Count > 0 && FocusedNode != null && FocusedColumn != null)
			{
				int catUid = (int)FocusedNode["CostCategoryUID"];
				string providerColumnName = FocusedColumn.FieldName + "@" + catUid.ToString();
				// Locked columns are editable - unlike non-locked columns, which need to check
				// the column.ReadOnly property.
				if (InputController.Instance.IsInputLocked((IEnumerable)mCostItems, providerColumnName) 
					|| (!FocusedColumn.ReadOnly && !FocusedColumn.ColumnEdit.ReadOnly))
				{
					e.ColumnName = providerColumnName;
					e.BusinessObjects = new ArrayList(mCostItems);
				}
				else
				{
					e.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Maps unit-cost columns to scales 1 to 3, with UnitCost counting as scale 1, and every
		/// other column to 0. Example: UnitCostScale3 gives 3 and Rate gives 0.
		/// </summary>
		private int GetScale(string fieldName)
		{
			int scale;
			switch (fieldName)
			{
				case UnitCostColumnName:
				case UnitCostScale1ColumnName:
					scale = 1;
					break;

				case UnitCostScale2ColumnName:
					scale = 2;
					break;

				case UnitCostScale3ColumnName:
					scale = 3;
					break;

				default:
					scale = 0;
					break;
			}
			return scale;
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, this matches either this tree control, or any
		/// control named "treeListEx1" whose status change involves one of the current items. It
		/// then reapplies the read-only rules for the focused node.
		/// </summary>
		protected virtual void HandleInputStatusChanged(InputStatusEventArgs e)
		{
			if (mTreeControl != null && e.Control == TreeListControl ||
				e.ControlName == "treeListEx1" && e.ContainsAnyOf(mCostItems))
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					// Queued with null sender and arguments, which TreeListFocusedNodeChanged
					// accepts.
					GuiThreadInvoker.BeginInvoke(mFocusedNodeChangedHandler, null, null);
				}
				else
				{
					TreeListFocusedNodeChanged(null, null);
				}
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// All three properties read the tree list inside mTreeControl.
		/// </summary>
		private TreeListEx TreeListControl
		{
			get { return mTreeControl.treeListEx1; }
		}

		private TreeListNode FocusedNode
		{
			get { return mTreeControl.treeListEx1.FocusedNode; }
		}

		private TreeListColumn FocusedColumn
		{
			get { return mTreeControl.treeListEx1.FocusedColumn; }
		}
		#endregion

		/// <summary>
		/// Subscribers get IsReadOnly preset to true for every column except Rate and may change
		/// it; only GetIsTopLevelColumnReadOnly raises this event.
		/// </summary>
		public event EventHandler<IsTopLevelColumnReadOnlyEventArgs> IsTopLevelColumnReadOnly;
		#region Deserialization

		/// <summary>
		/// Per-item snapshot that LoadCostTable compares across items. Getters return 0 or false
		/// when an array was not fetched and throw for an index outside a fetched array.
		/// </summary>
		[Serializable]
		class CostItemData
		{
			public double[] Scales1;
			public double[] Scales2;
			public double[] Scales3;

			public double[] UnitCosts;
			public double[] TotalCosts;
			public double[] SubjectCosts;

			public bool[] IsPercents;
			public double[] Rates;

			public ICurrency DisplayCurrency;

			public double[] BillingRates;
			public double[] BillingRateMarkups;
			public double[] BillingRateMarkupPercents;
			public BillingInfoDrivers[] BillingRateDrivers;

			public bool[] BillingRatesAreDelta;
			public bool[] BillingRateMarkupsAreDelta;
			public bool[] BillingRateMarkupPercentsAreDelta;

			public bool[][] ValuesAreDelta;

			public double GetScale1(int index)
			{
				if (Scales1 == null)
				{
					return 0;
				}
				return Scales1[index];
			}

			public double GetScale2(int index)
			{
				if (Scales2 == null)
				{
					return 0;
				}
				return Scales2[index];
			}

			public double GetScale3(int index)
			{
				if (Scales3 == null)
				{
					return 0;
				}
				return Scales3[index];
			}

			public double GetUnitCost(int index)
			{
				if (UnitCosts == null)
				{
					return 0;
				}
				return UnitCosts[index];
			}

			public double GetTotalCost(int index)
			{
				if (TotalCosts == null)
				{
					return 0;
				}
				return TotalCosts[index];
			}

			public double GetSubjectCost(int index)
			{
				if (SubjectCosts == null)
				{
					return 0;
				}
				return SubjectCosts[index];
			}

			public bool GetIsPercent(int index)
			{
				return IsPercents != null && IsPercents[index];
			}

			public double GetRate(int index)
			{
				if (Rates == null)
				{
					return 0;
				}
				return Rates[index];
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Removes the currency, InputController and form subscriptions made in the constructor and
		/// releases the cost table before the base disposal runs.
		/// </summary>
		public override void HDDispose()
		{
			CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mCurrenciesUpdatedHandler);

			InputController.Instance.InputControlInfoRequested -= mInputControlEventHandler;
			InputController.Instance.InputStatusChanged -= mInputStatusChangedEventHandler;

			DataAccessManager.DisposeDataSource(mCostTable);
			mParentForm.VisibleChanged -= HandleParentFormVisibleChanged;

			base.HDDispose();
		}

		#endregion
		/// <summary>
		/// Created and registered with the tree list in the constructor.
		/// </summary>
		private RepositoryItemTextEdit repositoryItemRightArrow;
		private RepositoryItemCheckEdit repositoryItemIndicator;
		#region Layout

		/// <summary>
		/// Keys that have no default caption are ignored. Values are stored as given, so a value
		/// that is not a string makes GetColumnCaption return null.
		/// </summary>
		private void SetColumnCaptionsFromCollection(Hashtable columnCaptions)
		{
			foreach (object key in columnCaptions.Keys)
			{
				SetColumnCaptionValueAtKey(key, columnCaptions[key]);
			}
		}

		private void SetColumnCaptionValueAtKey(object key, object value)
		{
			if (ColumnCaptions.ContainsKey(key))
			{
				ColumnCaptions[key] = value;
			}
		}

		/// <summary>
		/// Saves the layout as soon as the form is hidden, before the tree list can change its
		/// columns; InitLayout restores it by mTreeLayoutKey.
		/// </summary>
		private void HandleParentFormVisibleChanged(object sender, EventArgs e)
		{
			if (!mParentForm.Visible)
			{
				mTreeControl.treeListEx1.SaveLayout();
			}
		}
		#endregion
	}
}
