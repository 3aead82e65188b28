using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The program's grid: its PrimaryView is a GridViewEx; it adds shared check and text editors,
	/// columns made read-only (SetColumnReadOnly, shown greyed), columns read-only while a row is
	/// inserted, print options (OptionsPrintEx, SavedPageSettings, PropertyEditorForm), and
	/// raises FocusedCellChanged whenever the focused row or column of a view changes.
	/// </summary>
	public partial class GridControlEx : GridControl, IUpdateable
	{
		public delegate void ViewLoadedHandler(GridViewEx gridView);
		public delegate void FocusedCellChangedHandler(GridControlEx sender, GridViewEx focusedView, GridColumn focusedColumn);

		/// <summary>
		/// The back colour of cells in read-only columns.
		/// </summary>
		public static readonly Color ReadOnlyColumnBackColor = SystemColors.Control;

		/// <summary>
		/// Whether new grids start with block selection on (the user's option).
		/// </summary>
		public static bool IsDefaultBlockSelect { get; set; }

		/// <summary>
		/// Raised by RaiseGridOptionsChanged when the user changed the grid options.
		/// </summary>
		public static event EventHandler GridOptionsChanged;

		public static void RaiseGridOptionsChanged()
		{
			GridOptionsChanged?.Invoke(null, EventArgs.Empty);
		}

		public event ViewLoadedHandler ViewLoaded;
		public event FocusedCellChangedHandler FocusedCellChanged;
		public event EventHandler CaptionsRefreshed;

		private RepositoryItemCheckEdit mCheckEditor;
		private RepositoryItemTextEdit mTextEditor;
		private bool mAllowWordWrap = true;

		public GridControlEx()
		{
			IsBlockSelectEnabled = IsDefaultBlockSelect;
			// The context menu that ActionManager fills with the grid's actions and keeps up to date.
			ContextMenuStrip = new ContextMenuStrip();
			ViewRegistered += (sender, e) => HookView(e.View as ColumnView);
		}

		protected override BaseView CreateDefaultView()
		{
			GridViewEx view = new GridViewEx();
			HookView(view);
			return view;
		}

		public GridViewEx PrimaryView
		{
			get { return (GridViewEx)MainView; }
		}

		public bool IsBlockSelectEnabled { get; set; }

		public OptionsPrintEx OptionsPrintEx { get; } = new OptionsPrintEx();

		public PageSettingsEx SavedPageSettings { get; set; } = new PageSettingsEx();

		/// <summary>
		/// The field names of the columns that may not be edited while a new row is entered.
		/// </summary>
		public string[] ReadOnlyWhenInsertColumns { get; set; }

		/// <summary>
		/// Wraps long header captions and cell texts over several lines.
		/// </summary>
		public bool AllowWordWrap
		{
			get { return mAllowWordWrap; }
			set
			{
				mAllowWordWrap = value;
				foreach (GridViewEx view in Views.OfType<GridViewEx>())
				{
					DevExpress.Utils.WordWrap wrap = value ? DevExpress.Utils.WordWrap.Wrap : DevExpress.Utils.WordWrap.NoWrap;
					view.Appearance.HeaderPanel.TextOptions.WordWrap = wrap;
					view.Appearance.Row.TextOptions.WordWrap = wrap;
					view.OptionsView.RowAutoHeight = value;
				}
			}
		}

		public RepositoryItemCheckEdit CheckEditor
		{
			get
			{
				if (mCheckEditor == null)
				{
					mCheckEditor = new RepositoryItemCheckEdit();
					RepositoryItems.Add(mCheckEditor);
				}
				return mCheckEditor;
			}
		}

		public RepositoryItemTextEdit TextEditor
		{
			get
			{
				if (mTextEditor == null)
				{
					mTextEditor = new RepositoryItemTextEdit();
					RepositoryItems.Add(mTextEditor);
				}
				return mTextEditor;
			}
		}

		/// <summary>
		/// The views other than the primary one, in the order they were added.
		/// </summary>
		public List<GridViewEx> DetailViews
		{
			get { return Views.OfType<GridViewEx>().Where(v => v != MainView).ToList(); }
		}

		public int DetailViewCount
		{
			get { return DetailViews.Count; }
		}

		public GridViewEx GetDetailView(int index)
		{
			return DetailViews[index];
		}

		/// <summary>
		/// 0 for the primary view, 1 for a detail view, -1 for a view of another grid.
		/// </summary>
		public int GetDetailViewLevel(BaseView view)
		{
			if (view == MainView)
				return 0;
			return DetailViews.Contains(view) ? 1 : -1;
		}

		/// <summary>
		/// A form to choose the print font and whether colours are printed; its OK button
		/// stores the choice in OptionsPrintEx.
		/// </summary>
		public Form PropertyEditorForm
		{
			get { return new PrintOptionsForm(OptionsPrintEx); }
		}

		/// <summary>
		/// Shows the rows of a data source (a list, a table, or a data set with dataMember) and
		/// raises ViewLoaded for the primary view.
		/// </summary>
		public void SetDataSource(object dataSource)
		{
			SetDataSource(dataSource, string.Empty);
		}

		public void SetDataSource(object dataSource, string dataMember)
		{
			BeginUpdate();
			try
			{
				DataMember = dataMember;
				DataSource = dataSource;
				if (PrimaryView.Columns.Count == 0)
					PrimaryView.PopulateColumns();
				UpdateReadOnlyColumns();
			}
			finally
			{
				EndUpdate();
			}
			ViewLoaded?.Invoke(PrimaryView);
		}

		/// <summary>
		/// Adds a column to a view bound to a field, at a visible index (-1 hides it), with an
		/// editor and read-only when asked.
		/// </summary>
		public GridColumn AddColumn(DevExpress.XtraGrid.Views.Grid.GridView view, string fieldName, string caption, int visibleIndex, RepositoryItem editor, bool readOnly = false)
		{
			GridColumn column = view.Columns.AddField(fieldName);
			column.Name = "col" + fieldName;
			column.Caption = caption;
			if (editor != null)
			{
				if (!RepositoryItems.Contains(editor))
					RepositoryItems.Add(editor);
				column.ColumnEdit = editor;
			}
			column.VisibleIndex = visibleIndex;
			SetColumnReadOnly(column, readOnly);
			return column;
		}

		public GridColumn AddColumn(DevExpress.XtraGrid.Views.Grid.GridView view, string fieldName, string caption)
		{
			return AddColumn(view, fieldName, caption, view.VisibleColumns.Count, null, false);
		}

		public GridColumn AddColumn(DevExpress.XtraGrid.Views.Grid.GridView view, string fieldName, string caption, int visibleIndex)
		{
			return AddColumn(view, fieldName, caption, visibleIndex, null, false);
		}

		public GridColumn AddColumn(DevExpress.XtraGrid.Views.Grid.GridView view, string fieldName, string caption, RepositoryItem editor)
		{
			return AddColumn(view, fieldName, caption, view.VisibleColumns.Count, editor, false);
		}

		/// <summary>
		/// Makes a column read-only (or editable again) and shows read-only cells greyed.
		/// </summary>
		public static void SetColumnReadOnly(GridColumn column, bool readOnly)
		{
			column.OptionsColumn.ReadOnly = readOnly;
			column.AppearanceCell.BackColor = readOnly ? ReadOnlyColumnBackColor : Color.Empty;
		}

		/// <summary>
		/// Greys the cells of every read-only column again, after columns were made or changed.
		/// </summary>
		public void UpdateReadOnlyColumns()
		{
			foreach (ColumnView view in Views.OfType<ColumnView>())
			{
				foreach (GridColumn column in view.Columns)
					column.AppearanceCell.BackColor = column.OptionsColumn.ReadOnly ? ReadOnlyColumnBackColor : Color.Empty;
			}
		}

		/// <summary>
		/// True for a row handle of a data row of the view (no group, filter or new-item row).
		/// </summary>
		public static bool IsValidRow(BaseView view, int rowHandle)
		{
			ColumnView columnView = view as ColumnView;
			return columnView != null && columnView.IsDataRow(rowHandle);
		}

		/// <summary>
		/// Removes the filters the user set on the view's columns.
		/// </summary>
		public void ClearUserFilter(GridViewEx view)
		{
			view.ClearColumnsFilter();
		}

		/// <summary>
		/// Raises CaptionsRefreshed after the owner changed column captions.
		/// </summary>
		public void RefreshCaptions()
		{
			foreach (GridViewEx view in Views.OfType<GridViewEx>())
				view.RefreshColumnHeaderHeight();
			CaptionsRefreshed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Posts the value being edited in every view and closes the editors; false when a view
		/// kept its editor open because the value is not valid.
		/// </summary>
		public bool CloseEditors()
		{
			foreach (ColumnView view in Views.OfType<ColumnView>())
			{
				if (view.IsEditing && !view.PostEditor())
					return false;
				view.CloseEditor();
			}
			return true;
		}

		private readonly HashSet<ColumnView> mHookedViews = new HashSet<ColumnView>();

		private void HookView(ColumnView view)
		{
			if (view == null || !mHookedViews.Add(view))
				return;
			view.FocusedRowChanged += (sender, e) => RaiseFocusedCellChanged(view);
			view.FocusedColumnChanged += (sender, e) => RaiseFocusedCellChanged(view);
		}

		private void RaiseFocusedCellChanged(ColumnView view)
		{
			FocusedCellChanged?.Invoke(this, view as GridViewEx, view.FocusedColumn);
		}

		/// <summary>
		/// The print options form behind PropertyEditorForm.
		/// </summary>
		private class PrintOptionsForm : Form
		{
			public PrintOptionsForm(OptionsPrintEx options)
			{
				Text = UIContent.PrintOptions;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = FormStartPosition.CenterParent;
				MinimizeBox = false;
				MaximizeBox = false;
				ClientSize = new Size(300, 130);
				Font font = options.CustomFont;
				CheckBox foreColor = new CheckBox { Text = UIContent.PrintOptionsUseForeColor, Checked = options.UseForeColor, Location = new Point(12, 12), AutoSize = true };
				CheckBox backColor = new CheckBox { Text = UIContent.PrintOptionsUseBackColor, Checked = options.UseBackColor, Location = new Point(12, 36), AutoSize = true };
				Button fontButton = new Button { Text = UIContent.PrintOptionsFont, Location = new Point(12, 62), AutoSize = true };
				fontButton.Click += (sender, e) =>
				{
					using (FontDialog dialog = new FontDialog { Font = font ?? Font })
					{
						if (dialog.ShowDialog(this) == DialogResult.OK)
							font = dialog.Font;
					}
				};
				Button ok = new Button { Text = UIContent.ButtonOkText, DialogResult = DialogResult.OK, Location = new Point(132, 96) };
				Button cancel = new Button { Text = UIContent.ButtonCancelText, DialogResult = DialogResult.Cancel, Location = new Point(213, 96) };
				ok.Click += (sender, e) =>
				{
					options.UseForeColor = foreColor.Checked;
					options.UseBackColor = backColor.Checked;
					options.CustomFont = font;
				};
				Controls.AddRange(new Control[] { foreColor, backColor, fontButton, ok, cancel });
				AcceptButton = ok;
				CancelButton = cancel;
			}
		}
	}
}
