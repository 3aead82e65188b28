/*
 * Builds a print-options dialog for a source grid: it copies the source's data and a subset of its
 * columns into a preview grid, shows the source's current print settings as checkboxes and a font,
 * and writes the choices back to the source grid's print options. The constructor wires the
 * handlers, builds the preview, then loads the options. Options move through one Hashtable keyed
 * by checkbox control name, plus "mFontDialog" for the font. LoadOptions fills the controls from
 * that table, StoreOptions copies the controls back into it, and SetGridOptions pushes the table
 * onto the source grid. Each checkbox change rebuilds the preview unless a load is in progress.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
	public class ReportOptionsDialog : TalvoNix.UserInterface.ReportOptionsForm
	{

		#region Member Variables

		/// <summary>
		/// Keys are the names of the CheckEdits in grpOptions plus "mFontDialog". Values are bool
		/// or Font. The defaults button sets it to null until LoadOptions refills it with defaults.
		/// </summary>
		private Hashtable mOptions;

		/// <summary>
		/// Grid whose print options are read and written. The preview also copies column widths,
		/// group expansion and open detail rows from it.
		/// </summary>
		private GridControlEx mSourceGrid;
		private GridCellStyleController mGridStyleController;
		private FontDialog mFontDialog;
		private FontConverter mFontConverter;
		/// <summary>
		/// Set in InitializePreviewGrid when the source has at least one data relation. Gates all
		/// detail handling in the preview.
		/// </summary>
		private bool mHasDetails;
		/// <summary>
		/// Set by CopySomeColumns when a copied column carries a summary. A view's footer only
		/// appears in the preview when its flag is set and grand totals are checked.
		/// </summary>
		private bool mPrimaryHasFooter;
		private bool mDetailHasFooter;
		/// <summary>
		/// True while LoadOptions sets checkboxes, so HandleCheckedChanged does not rebuild the
		/// preview once per box.
		/// </summary>
		private bool mIgnoreChanges;

		#endregion

		#region Constants

		/// <summary>
		/// Upper limit on visible columns copied into the preview. Hidden sort columns are added on
		/// top of it.
		/// </summary>
		private const int ColumnsToDisplay = 10;

		#endregion

		#region Public Interface

		/// <summary>
		/// This method is only to be used by Register.Init()!
		/// </summary>
		public static new void Init()
		{
		}

		/// <summary>
		/// Order matters: PrepareControls creates the font dialog that LoadOptionsFromGrid writes
		/// to, and InitializePreviewGrid sets mHasDetails and the columns that UpdatePreviewGrid
		/// reads.
		/// </summary>
		public ReportOptionsDialog(GridControlEx sourceGrid)
		{
			mSourceGrid = sourceGrid;

			PrepareControls();
			InitializePreviewGrid();
			LoadOptionsFromGrid();
		}

		/// <summary>
		/// Discards any unsaved checkbox edits. If the source grid is disposed, the table comes
		/// back empty, so no checkbox is changed.
		/// </summary>
		public void LoadOptionsFromGrid()
		{
			mOptions = GetOptionsFromGrid(mSourceGrid);

			LoadOptions();
			UpdatePreviewFont();
			UpdatePreviewGrid();
		}

		/// <summary>
		/// StoreOptions must run first because SetGridOptions reads only the table, not the
		/// controls.
		/// </summary>
		public void ApplyOptionsToGrid()
		{
			StoreOptions();

			SetGridOptions(mSourceGrid);
		}

		/// <summary>
		/// Hidden buttons also stop OnVisibleChanged from refreshing the preview.
		/// </summary>
		public void HideOKCancelButtons()
		{
			btnOK.Visible = btnCancel.Visible = false;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// The preview views hold cloned BusinessObjectView sources made for this dialog, so they
		/// are disposed here together with the font dialog.
		/// </summary>
		protected override void Dispose(bool disposing)
		{

			mFontDialog.Dispose();
			foreach (GridView view in gridPreview.Views)
			{
				if (view.DataSource is BusinessObjectView)
					((BusinessObjectView)view.DataSource).Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Refreshes the preview each time the dialog is shown, so width and expansion changes made
		/// in the source grid since construction appear.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			if (Visible && btnOK.Visible)
				UpdatePreviewGrid();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Groups and details are expanded first, then the checkbox settings are applied inside one
		/// update lock. Exceptions are logged rather than raised, and EndUpdate in finally always
		/// releases the lock.
		/// </summary>
		private void UpdatePreviewGrid()
		{
			UpdatePreviewGroups();
			UpdatePreviewDetails();

			gridPreview.BeginUpdate();

			try
			{
				gridPreview.OptionsPrintEx.UseForeColor = chkUseForeColor.Checked;
				gridPreview.OptionsPrintEx.UseBackColor = chkUseBackColor.Checked;

				foreach (GridViewEx view in gridPreview.Views)
				{
					view.OptionsView.ColumnAutoWidth = chkAutoColumnWidth.Checked;
					if (chkAutoColumnWidth.Checked == false)
					{
						if (view.IsDetailView == false)
						{
							foreach (GridColumn column in view.VisibleColumns)
							{
								// Widths are matched by visible index, which relies on
								// CopySomeColumns having kept the source's visible order.
								column.Width = mSourceGrid.PrimaryView.VisibleColumns[column.VisibleIndex].Width;
							}
						}
						else
						{
							if (mSourceGrid.DetailViewCount > 0)
							{
								// Only the first source detail view supplies widths, and it is
								// used for every preview detail view.
								GridViewEx sourceView = mSourceGrid.GetDetailView(0);
								foreach (GridColumn column in view.VisibleColumns)
								{
									column.Width = sourceView.VisibleColumns[column.VisibleIndex].Width;
								}
							}
						}
					}
					view.OptionsView.ShowColumnHeaders = chkColumnHeader.Checked;
					// Example: a primary view with no summary columns has mPrimaryHasFooter false,
					// so its footer stays hidden even when grand totals are checked.
					view.OptionsView.ShowFooter = (view.IsDetailView ? mDetailHasFooter : mPrimaryHasFooter) && chkGrandTotals.Checked;
					if (view.IsDetailView == false)
					{
						view.OptionsPrint.PrintGroupFooter = chkGroupTotals.Checked;
						if (mPrimaryHasFooter && chkGroupTotals.Checked)
							view.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;
						else
							view.OptionsView.GroupFooterShowMode = GroupFooterShowMode.Hidden;
					}
					view.OptionsView.ShowHorizontalLines = (chkHorizontalLines.Checked ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False);
					view.OptionsView.ShowVerticalLines = (chkVerticalLines.Checked ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False);
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
			}
			finally
			{
				gridPreview.EndUpdate();
			}
		}

		/// <summary>
		/// The checkbox is enabled only when the preview has grouped columns, which
		/// InitializePreviewGrid decides.
		/// </summary>
		private void UpdatePreviewGroups()
		{
			// Only if they are shown
			if (chkExpandGroups.Enabled)
			{
				gridPreview.PrimaryView.CollapseAllGroups();
				if (chkExpandGroups.Checked)
					gridPreview.PrimaryView.ExpandAllGroups();
				else
				{
					int rowHandle;
					// Group rows use negative handles starting at -1. The loop copies the source's
					// expanded state to the same handle number in the preview and stops at the
					// first handle the source reports as Hidden.
					for (rowHandle = -1;
					     mSourceGrid.PrimaryView.IsRowVisible(rowHandle) != RowVisibleState.Hidden;
					     rowHandle--)
					{
						if (mSourceGrid.PrimaryView.GetRowExpanded(rowHandle))
							gridPreview.PrimaryView.SetRowExpanded(rowHandle, true);
					}
				}
			}
		}

		/// <summary>
		/// The expand-details box is enabled only while include-details is checked. With
		/// include-details off, every master row is collapsed.
		/// </summary>
		private void UpdatePreviewDetails()
		{
			if (mHasDetails)
			{
				SetControlEnabled(chkExpandDetails, chkIncludeDetails.Checked);
				if (chkIncludeDetails.Checked == false)
				{
					gridPreview.PrimaryView.CollapseAllDetails();
				}
				else
				{
					int sourceRowHandle, destRowHandle;

					if (chkExpandDetails.Checked)
					{
						// Walks data rows from handle 0 until one is hidden. Each non-empty
						// collapsed master row is opened, then every row of its first detail view
						// is opened, giving two levels.
						for (sourceRowHandle = 0;
						     gridPreview.PrimaryView.IsRowVisible(sourceRowHandle) != RowVisibleState.Hidden;
						     sourceRowHandle++)
						{
							if (gridPreview.PrimaryView.IsMasterRowEmpty(sourceRowHandle) == false
							    && gridPreview.PrimaryView.GetMasterRowExpanded(sourceRowHandle) == false)
							{
								gridPreview.PrimaryView.SetMasterRowExpanded(sourceRowHandle, true);
								GridViewEx detailView = (GridViewEx)gridPreview.PrimaryView.GetDetailView(sourceRowHandle, 0);
								for (destRowHandle = 0;
								     detailView.IsRowVisible(destRowHandle) != RowVisibleState.Hidden;
								     destRowHandle++)
								{
									if (detailView.IsMasterRowEmpty(destRowHandle) == false
									    && detailView.GetMasterRowExpanded(destRowHandle) == false)
									{
										detailView.SetMasterRowExpanded(destRowHandle, true);
									}
								}
							}
						}
					}
					else
					{
						gridPreview.PrimaryView.CollapseAllDetails();

						// Gets the rows on which details need to be displayed

						ArrayList detailSource = new ArrayList();
						// Collects the row objects behind the detail views currently open in the
						// source grid.
						foreach (GridViewEx view in mSourceGrid.Views)
						{
							if (view.IsDetailView)
							{
								detailSource.Add(view.SourceRow);
							}
						}
						// Sort and BinarySearch use the default comparer, so the collected row
						// objects must be comparable with one another.
						detailSource.Sort();

						// Compares the rows between the two collections

						for (sourceRowHandle = 0;
						     sourceRowHandle < gridPreview.PrimaryView.RowCount && gridPreview.PrimaryView.IsRowVisible(sourceRowHandle) != RowVisibleState.Hidden;
						     sourceRowHandle++)
						{
							if (detailSource.BinarySearch(gridPreview.PrimaryView.GetRow(sourceRowHandle)) > -1)
							{
								gridPreview.PrimaryView.SetMasterRowExpanded(sourceRowHandle, true);
							}
						}
					}

				}
			}
		}

		/// <summary>
		/// Reads the font from mFontDialog, so it must run after LoadOptions or after the font
		/// dialog returns. Shows the font as text, sets it as the print font, and applies it to
		/// every appearance of the primary view and the first detail view.
		/// </summary>
		private void UpdatePreviewFont()
		{
			gridPreview.BeginUpdate();
			Font labelFont = mFontDialog.Font;

			txtFont.Text = mFontConverter.ConvertToString(labelFont);
			gridPreview.OptionsPrintEx.CustomFont = labelFont;
			foreach (AppearanceObject appearance in gridPreview.PrimaryView.Appearance)
			{
				appearance.Font = labelFont;
			}
			if (gridPreview.DetailViewCount > 0)
			{
				foreach (AppearanceObject appearance in gridPreview.GetDetailView(0).Appearance)
				{
					appearance.Font = labelFont;
				}
			}
			gridPreview.EndUpdate();
		}

		/// <summary>
		/// When the source is already disposed, the preview stays empty and every option control
		/// plus OK is disabled. Otherwise the data, relations and columns are copied.
		/// </summary>
		private void InitializePreviewGrid()
		{
			gridPreview.BeginUpdate();

			gridPreview.PrimaryView.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;
			gridPreview.PrimaryView.OptionsView.ShowGroupPanel = false;
			gridPreview.PrimaryView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;

			gridPreview.PrimaryView.FixedLineWidth = 1;
			gridPreview.UseDisabledStatePainter = false;

			if (mSourceGrid.IsDisposed)
			{
				Utility.MessageBoxShow(UIContent.ReportOptionsDialogWarningSourceRegisterClosed, UIContent.Attention);

				SetControlsEnabled(false, new Control[]
						{
								btnOK           
									        ,btnFont        
									        ,btnDefaults    
									        ,chkAutoColumnWidth
									        ,chkColumnHeader  
									        ,chkExpandDetails 
									        ,chkExpandGroups  
									        ,chkGrandTotals   
									        ,chkGroupTotals   
									        ,chkHorizontalLines
									        ,chkIncludeDetails
									        ,chkUseBackColor  
									        ,chkUseForeColor  
									        ,chkVerticalLines 
						});
			}
			else
			{

				// The only way to unregister this event is to dispose the grid, so
				// create a clone of the source grid to prevent any references to the
				// event.  (Even though we dispose the clone)
				IBindingList sourceBindingList = (IBindingList)mSourceGrid.PrimaryView.DataSource;
				if (sourceBindingList is BusinessObjectView)
				{
					sourceBindingList = (BusinessObjectView)((BusinessObjectView)sourceBindingList).Clone();
					((BusinessObjectView)sourceBindingList).IsAlive = false;
				}

				// Only the first two relations are used. With none, the preview is flat. With one
				// or two, the preview gets detail levels.
				IRelation relation0 = mSourceGrid.GetDataSourceRelation(0);
				IRelation relation1 = mSourceGrid.GetDataSourceRelation(1);

				if (relation0 == null)
				{
					gridPreview.SetDataSource(sourceBindingList);
				}
				else if (relation1 == null)
				{
					mHasDetails = true;

					gridPreview.SetDataSource(sourceBindingList, new IRelation[] { relation0 });
				}
				else
				{
					mHasDetails = true;

					gridPreview.SetDataSource(sourceBindingList, new IRelation[] { relation0, relation1 });
				}

				if (sourceBindingList is BusinessObjectView)
				{
					mGridStyleController = new GridCellStyleController(gridPreview);
				}
				else
				{
					// Non-BusinessObjectView sources get a controller without its extra arguments.
					// Display styles are then forwarded to the source form through
					// HandleGridCustomDisplayStyle, and the preview's columns are cleared so that
					// only copied columns remain.
					mGridStyleController = new GridCellStyleController(gridPreview, null, null);
					gridPreview.OwnsDataView = gridPreview.OwnsDataTable = false;

					gridPreview.PrimaryView.Columns.Clear();
					if (gridPreview.DetailViewCount > 0)
						gridPreview.GetDetailView(0).Columns.Clear();

					mGridStyleController.CustomDisplayStyle += new GridCellStyleController.CustomDisplayStyleHandler(HandleGridCustomDisplayStyle);
				}
				mGridStyleController.IsPrint = true;

				CopySomeColumns(mSourceGrid.PrimaryView, gridPreview.PrimaryView);

				if (mHasDetails)
				{
					if (mSourceGrid.DetailViewCount > 0)
						CopySomeColumns(mSourceGrid.GetDetailView(0), gridPreview.GetDetailView(0));
				}
				else
					SetControlsEnabled(false, new Control[] { chkIncludeDetails, chkExpandDetails });

				// The enabled state set here is what UpdatePreviewGroups checks before touching
				// groups.
				SetControlsEnabled(gridPreview.PrimaryView.GroupedColumns.Count > 0, new Control[] { chkGroupTotals, chkExpandGroups });
			}

			gridPreview.EndUpdate();
		}

		/// <summary>
		/// Summaries are computed only for BusinessObjectView sources with a Factory. Other sources
		/// leave the event arguments untouched.
		/// </summary>
		private void HandleCustomSummaryValue(GridViewEx sender, GridViewEx.CustomSummaryValueEventArgs e)
		{
			if (sender.DataSource is BusinessObjectView dataView)
			{
				if (dataView.Factory != null)
					RegisterController.CustomSummaryCalculate(null, dataView.Job, dataView.Factory, sender, e);
			}
		}

		/// <summary>
		/// Copies up to ten visible columns, then this view's hidden sort columns, then hidden sort
		/// parent columns not already taken. Example: 14 visible columns and one hidden sort column
		/// give 11 preview columns.
		/// </summary>
		private void CopySomeColumns(GridViewEx source, GridViewEx dest)
		{
			ArrayList columns = new ArrayList();
			for (int x = 0; x < ColumnsToDisplay && x < source.VisibleColumns.Count; x++)
			{
				columns.Add(source.VisibleColumns[x]);
			}

			foreach (GridColumn column in source.HiddenSortColumns)
			{
				if (column.View == source)
				{
					columns.Add(column);
				}
			}

			foreach (GridColumn column in source.HiddenSortParentColumns)
			{
				if (column.View == source && columns.Contains(column) == false)
				{
					columns.Add(column);
				}
			}

			RepositoryItem repositoryItem;
			GridColumn destinationColumn;
			bool hasCustomSummaryValue = false;

			foreach (GridColumn column in columns)
			{
				destinationColumn = dest.Columns.Add();
				// Hidden sort columns keep their own VisibleIndex here, so they are created hidden
				// and still drive sorting and grouping.
				destinationColumn.VisibleIndex = column.VisibleIndex;

				destinationColumn.FieldName = column.FieldName;
				destinationColumn.Caption = column.Caption;
				destinationColumn.GroupIndex = column.GroupIndex;

				repositoryItem = null;
				// Lookup editors get a fresh preview item copied with Assign. The source's shared
				// editors map by reference to the preview's matching editor, and anything else
				// falls back to the plain text editor.
				if (column.ColumnEdit is RepositoryItemLookUpEdit)
				{
					repositoryItem = gridPreview.GetLookUpEdit();
					repositoryItem.Assign(column.ColumnEdit);
				}
				else if (column.ColumnEdit == source.GridControlEx.CheckEditor)
				{
					repositoryItem = gridPreview.CheckEditor;
				}
				else if (column.ColumnEdit == source.GridControlEx.AllCapsTextEditor)
				{
					repositoryItem = gridPreview.AllCapsTextEditor;
				}
				else if (column.ColumnEdit == source.GridControlEx.RichTextEditor)
				{
					repositoryItem = gridPreview.RichTextEditor;
				}
				else if (column.ColumnEdit == source.GridControlEx.MemoEditor)
				{
					repositoryItem = gridPreview.MemoEditor;
				}
				else if (column.ColumnEdit == source.GridControlEx.DateTimeEditor)
				{
					repositoryItem = gridPreview.DateTimeEditor;
				}
				else
				{
					repositoryItem = gridPreview.TextEditor;
				}
				destinationColumn.ColumnEdit = repositoryItem;

				destinationColumn.DisplayFormat.FormatType = column.DisplayFormat.FormatType;
				destinationColumn.DisplayFormat.FormatString = column.DisplayFormat.FormatString;

				destinationColumn.GroupIndex = column.GroupIndex;
				// A copied summary is also added as a group summary of the same type, and it turns
				// on the footer flag for this view's level.
				if (column.SummaryItem.SummaryType != SummaryItemType.None)
				{
					destinationColumn.SummaryItem.FieldName = column.SummaryItem.FieldName;
					destinationColumn.SummaryItem.SummaryType = column.SummaryItem.SummaryType;
					destinationColumn.SummaryItem.DisplayFormat = column.SummaryItem.DisplayFormat;

					dest.GroupSummary.Add(destinationColumn.SummaryItem.SummaryType, column.FieldName, destinationColumn, column.SummaryItem.DisplayFormat);

					dest.OptionsView.ShowFooter = true;
					dest.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;
					if (dest.IsDetailView)
						mDetailHasFooter = true;
					else
						mPrimaryHasFooter = true;

					if (destinationColumn.SummaryItem.SummaryType != SummaryItemType.None)
						hasCustomSummaryValue = true;
				}

				destinationColumn.SortIndex = column.SortIndex;
				destinationColumn.SortOrder = column.SortOrder;
				destinationColumn.Width = column.Width;

				destinationColumn.Fixed = column.Fixed;
			}

			// The handler is attached once per view, only when at least one summary was copied.
			if (hasCustomSummaryValue)
			{
				dest.CustomSummaryValue += HandleCustomSummaryValue;
			}
		}

		#endregion

		#region Options

		/// <summary>
		/// Every CheckEdit in grpOptions shares one handler, so a new option box needs only a
		/// matching key in the option methods.
		/// </summary>
		private void PrepareControls()
		{
			PrepareFonts();

			foreach (Control control in grpOptions.Controls)
			{
				if (control is CheckEdit)
					((CheckEdit)control).CheckedChanged += new EventHandler(HandleCheckedChanged);
			}

			btnDefaults.Click += new EventHandler(HandleDefaultsClick);
			btnOK.Click += new EventHandler(HandleOkClick);
			btnCancel.Click += new EventHandler(HandleCancelClick);

			// Detail views created in the preview get their own BusinessObjectView sources, and
			// HandleGridViewRemoved disposes them when the views go away.
			gridPreview.ViewRemoved += new ViewOperationEventHandler(HandleGridViewRemoved);
		}

		private void PrepareFonts()
		{
			mFontDialog = new FontDialog();
			mFontDialog.MaxSize = 30;
			mFontDialog.ShowApply = false;
			mFontDialog.ShowHelp = false;
			mFontConverter = new FontConverter();

			btnFont.Click += new EventHandler(HandleFontClick);
		}

		private void HandleFontClick(object sender, EventArgs e)
		{
			// Any result other than Cancel applies the chosen font to the preview. It reaches the
			// source grid only through StoreOptions.
			if (DialogResult.Cancel != mFontDialog.ShowDialog(this))
			{
				UpdatePreviewFont();
			}
		}

		/// <summary>
		/// A null table is replaced by defaults. Checkboxes without a key in the table keep their
		/// current state.
		/// </summary>
		private void LoadOptions()
		{
			mIgnoreChanges = true;
			if (mOptions == null)
				mOptions = GetDefaultOptions(mSourceGrid);

			foreach (Control control in grpOptions.Controls)
			{
				if (control is CheckEdit)
				{
					if (mOptions.Contains(control.Name))
						((CheckEdit)control).Checked = (bool)mOptions[control.Name];
				}
			}

			// When the table has no font entry, the cast yields null.
			mFontDialog.Font = (Font)mOptions["mFontDialog"];
			mIgnoreChanges = false;
		}

		/// <summary>
		/// Every CheckEdit is written, including disabled ones. The control names become the keys
		/// that SetGridOptions reads by literal name.
		/// </summary>
		private void StoreOptions()
		{
			mOptions["mFontDialog"] = mFontDialog.Font;

			foreach (Control control in grpOptions.Controls)
			{
				if (control is CheckEdit)
					mOptions[control.Name] = ((CheckEdit)control).Checked;
			}
		}

		private void HandleCheckedChanged(object sender, EventArgs e)
		{
			if (mIgnoreChanges == false)
				UpdatePreviewGrid();
		}

		/// <summary>
		/// No is the default button. Clearing mOptions makes LoadOptions fall back to
		/// GetDefaultOptions.
		/// </summary>
		private void HandleDefaultsClick(object sender, EventArgs e)
		{
			if (DialogResult.Yes == Utility.MessageBoxShow(UIContent.ReportOptionsDialogPromptRestoreDefaultsText,
			                                               UIContent.ReportOptionsDialogPromptRestoreDefaultsTitle,
			                                               MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
			{
				mOptions = null;
				LoadOptions();
				UpdatePreviewGrid();
				UpdatePreviewFont();
			}
		}

		private void HandleOkClick(object sender, EventArgs e)
		{
			ApplyOptionsToGrid();
		}

		/// <summary>
		/// Cancel closes without StoreOptions, so the source grid keeps its settings.
		/// </summary>
		private void HandleCancelClick(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Returns an empty table for a disposed grid. The font default is the primary view's row
		/// font.
		/// </summary>
		private Hashtable GetDefaultOptions(GridControlEx grid)
		{
			Hashtable result = new Hashtable();

			if (grid.IsDisposed == false)
			{
				result["mFontDialog"] = grid.PrimaryView.Appearance.Row.Font;
				result["chkUseForeColor"] = true;
				result["chkUseBackColor"] = false;
				result["chkAutoColumnWidth"] = false;
				result["chkColumnHeader"] = true;
				result["chkGrandTotals"] = true;
				result["chkGroupTotals"] = true;
				result["chkHorizontalLines"] = true;
				result["chkVerticalLines"] = true;
				result["chkIncludeDetails"] = true;
				result["chkExpandDetails"] = false;
				result["chkExpandGroups"] = false;
			}

			return result;
		}

		private Hashtable GetOptionsFromGrid(GridControlEx grid)
		{
			Hashtable result = new Hashtable();

			if (grid.IsDisposed == false)
			{
				// When no custom print font is set, the primary view's row font is used.
				result["mFontDialog"] = (grid.OptionsPrintEx.CustomFont == null ? grid.PrimaryView.Appearance.Row.Font : grid.OptionsPrintEx.CustomFont);
				result["chkUseForeColor"] = grid.OptionsPrintEx.UseForeColor;
				result["chkUseBackColor"] = grid.OptionsPrintEx.UseBackColor;
				result["chkAutoColumnWidth"] = grid.PrimaryView.OptionsPrint.AutoWidth;
				result["chkColumnHeader"] = grid.PrimaryView.OptionsPrint.PrintHeader;
				result["chkGrandTotals"] = grid.PrimaryView.OptionsPrint.PrintFooter;
				result["chkGroupTotals"] = grid.PrimaryView.OptionsPrint.PrintGroupFooter;
				result["chkHorizontalLines"] = grid.PrimaryView.OptionsPrint.PrintHorzLines;
				result["chkVerticalLines"] = grid.PrimaryView.OptionsPrint.PrintVertLines;
				result["chkIncludeDetails"] = grid.PrimaryView.OptionsPrint.PrintDetails;
				result["chkExpandDetails"] = grid.PrimaryView.OptionsPrint.ExpandAllDetails;
				result["chkExpandGroups"] = grid.PrimaryView.OptionsPrint.ExpandAllGroups;
			}

			return result;
		}

		/// <summary>
		/// Casts assume every key is present; a missing bool key unboxes null and throws.
		/// </summary>
		private void SetGridOptions(GridControlEx grid)
		{
			Font labelFont = (Font)mOptions["mFontDialog"];
			grid.OptionsPrintEx.CustomFont = labelFont;
			grid.OptionsPrintEx.UseForeColor = (bool)mOptions["chkUseForeColor"];
			grid.OptionsPrintEx.UseBackColor = (bool)mOptions["chkUseBackColor"];
			grid.PrimaryView.OptionsPrint.AutoWidth = (bool)mOptions["chkAutoColumnWidth"];
			grid.PrimaryView.OptionsPrint.PrintHeader = (bool)mOptions["chkColumnHeader"];
			grid.PrimaryView.OptionsPrint.PrintFooter = (bool)mOptions["chkGrandTotals"];
			grid.PrimaryView.OptionsPrint.PrintGroupFooter = (bool)mOptions["chkGroupTotals"];
			grid.PrimaryView.OptionsPrint.PrintHorzLines = (bool)mOptions["chkHorizontalLines"];
			grid.PrimaryView.OptionsPrint.PrintVertLines = (bool)mOptions["chkVerticalLines"];
			grid.PrimaryView.OptionsPrint.PrintDetails = (bool)mOptions["chkIncludeDetails"];
			grid.PrimaryView.OptionsPrint.ExpandAllDetails = (bool)mOptions["chkExpandDetails"];
			grid.PrimaryView.OptionsPrint.ExpandAllGroups = (bool)mOptions["chkExpandGroups"];

			// Detail views copy only auto width, header, expand details and grid lines from the
			// primary view. Footers, details and colours are set only on the primary view.
			for (int ix = 0; ix < grid.DetailViewCount; ix++)
			{
				GridViewEx detailView = grid.GetDetailView(ix);
				detailView.BeginUpdate();
				detailView.OptionsPrint.AutoWidth = grid.PrimaryView.OptionsPrint.AutoWidth;
				detailView.OptionsPrint.PrintHeader = grid.PrimaryView.OptionsPrint.PrintHeader;
				detailView.OptionsPrint.ExpandAllDetails = grid.PrimaryView.OptionsPrint.ExpandAllDetails;
				detailView.OptionsPrint.PrintHorzLines = grid.PrimaryView.OptionsPrint.PrintHorzLines;
				detailView.OptionsPrint.PrintVertLines = grid.PrimaryView.OptionsPrint.PrintVertLines;
				detailView.NeedsDetailSync = true;
				detailView.EndUpdate();
			}
		}

		/// <summary>
		/// Only detail views are handled here. The primary view's source is disposed in Dispose.
		/// </summary>
		private void HandleGridViewRemoved(object sender, ViewOperationEventArgs e)
		{
			if (e.View.IsDetailView && e.View.DataSource is BusinessObjectView)
				((BusinessObjectView)e.View.DataSource).Dispose();
		}

		/// <summary>
		/// Looks up an instance method named HandleGridCustomDisplayStyle, public or not, on the
		/// form hosting the source grid, and invokes it with the column and row. It returns Normal
		/// when the form has no such method.
		/// </summary>
		private DisplayStyle HandleGridCustomDisplayStyle(GridColumn column, object row)
		{
			DisplayStyle result = DisplayStyle.Normal;

			Form sourceForm = mSourceGrid.FindForm();

			MethodInfo hasCustomDisplayStyle = sourceForm.GetType().GetMethod("HandleGridCustomDisplayStyle",
			                                                                  BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (hasCustomDisplayStyle != null)
				result = (DisplayStyle)hasCustomDisplayStyle.Invoke(sourceForm, new object[] { column, row });

			return result;
		}

		#endregion

	}
}
