using System;
using System.Drawing;
using System.Linq;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The program's tree list: read-only columns shown greyed, column widths and order kept
	/// under a layout key (InitLayout, saved when the tree is disposed), captions the user gave
	/// columns (InitCustomCaptions), and flags telling handlers that an update or a new data
	/// source is under way. FocusedNodeChanged can be raised again for the current node.
	/// </summary>
	public partial class TreeListEx : TreeList
	{
		private const string LayoutPreferencePrefix = "TreeLayout.";
		private const string CaptionPreferencePrefix = "TreeCaption.";

		private FocusedNodeChangedEventHandler mFocusedNodeChanged;
		private string mLayoutKey;

		public TreeListEx()
		{
			base.FocusedNodeChanged += (sender, e) => mFocusedNodeChanged?.Invoke(this, e);
		}

		public new event FocusedNodeChangedEventHandler FocusedNodeChanged
		{
			add { mFocusedNodeChanged += value; }
			remove { mFocusedNodeChanged -= value; }
		}

		/// <summary>
		/// Tells the FocusedNodeChanged handlers again about the focused node.
		/// </summary>
		public void RaiseFocusedNodeChanged()
		{
			mFocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(FocusedNode, FocusedNode));
		}

		public bool IsUpdateInProgress
		{
			get { return IsUpdateLocked; }
		}

		public bool IsUpdateDataSourceInProgress { get; private set; }

		public new object DataSource
		{
			get { return base.DataSource; }
			set
			{
				IsUpdateDataSourceInProgress = true;
				try
				{
					base.DataSource = value;
				}
				finally
				{
					IsUpdateDataSourceInProgress = false;
				}
			}
		}

		public static void SetColumnReadOnly(TreeListColumn column, bool readOnly)
		{
			column.OptionsColumn.ReadOnly = readOnly;
			column.AppearanceCell.BackColor = readOnly ? GridControlEx.ReadOnlyColumnBackColor : Color.Empty;
		}

		/// <summary>
		/// Puts back the column widths and order saved under the key ("field:width:index;..."),
		/// and saves them there when the tree is disposed. False when none was saved.
		/// </summary>
		public bool InitLayout(string layoutKey)
		{
			mLayoutKey = layoutKey;
			string layout = UserPreferences.GetUserPreference(LayoutPreferencePrefix + layoutKey);
			if (string.IsNullOrEmpty(layout))
				return false;
			foreach (string entry in layout.Split(';'))
			{
				string[] parts = entry.Split(':');
				TreeListColumn column = parts.Length == 3 ? Columns.FirstOrDefault(c => c.FieldName == parts[0]) : null;
				if (column == null)
					continue;
				column.Width = int.Parse(parts[1]);
				column.VisibleIndex = int.Parse(parts[2]);
			}
			return true;
		}

		public void SaveLayout()
		{
			UserPreferences.SaveUserPreference(LayoutPreferencePrefix + mLayoutKey,
				string.Join(";", Columns.Select(c => c.FieldName + ":" + c.Width + ":" + c.VisibleIndex)));
		}

		/// <summary>
		/// Shows the captions the user gave the columns under the key, except for the columns
		/// whose captions are named in notCustomizable.
		/// </summary>
		public void InitCustomCaptions(string layoutKey, string[] notCustomizable = null)
		{
			foreach (TreeListColumn column in Columns)
			{
				if (notCustomizable != null && notCustomizable.Contains(column.Caption))
					continue;
				string caption = UserPreferences.GetUserPreference(CaptionPreferencePrefix + layoutKey + "." + column.FieldName);
				if (!string.IsNullOrEmpty(caption))
					column.Caption = caption;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && mLayoutKey != null)
			{
				SaveLayout();
				mLayoutKey = null;
			}
			base.Dispose(disposing);
		}
	}
}
