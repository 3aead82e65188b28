namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The saved view (column layout) of a grid under a key: Init restores it, Save keeps the
	/// current one (see <see cref="Utility.SaveGridLayout"/>).
	/// </summary>
	public class GridSavedViewManager
	{
		public string LayoutKey { get; private set; }
		public GridControlEx Grid { get; private set; }
		public bool IsViewLoaded { get; private set; }

		/// <summary>The name of the view the grid shows (see <see cref="PreDefinedSpecialView"/>).</summary>
		public string ViewName { get; private set; }

		public string StandardView
		{
			get { return PreDefinedSpecialView.Instance.DisplayStandardView; }
		}

		/// <summary>Whether the view choice also offers printing the grid as a report.</summary>
		public bool ShowReportOption { get; set; }

		public void Init(string layoutKey, GridControlEx grid)
		{
			Init(layoutKey, grid, false, null, true);
		}

		/// <summary>
		/// Binds the manager to the grid and key; with loadView the saved layout (or the one saved
		/// for the table name) is put back.
		/// </summary>
		public void Init(string layoutKey, GridControlEx grid, bool isReport, string tableName, bool loadView)
		{
			LayoutKey = layoutKey;
			Grid = grid;
			grid.PrimaryView.IsViewLoading = true;
			try
			{
				IsViewLoaded = loadView && Utility.LoadGridLayout(tableName ?? layoutKey, layoutKey, grid);
			}
			finally
			{
				grid.PrimaryView.IsViewLoading = false;
			}
			ViewName = IsViewLoaded ? PreDefinedSpecialView.Instance.PreviousView : StandardView;
		}

		/// <summary>
		/// Binds the manager to the grid and key and shows the named view: the previous view puts
		/// back the layout saved under the key, the standard view keeps the grid's own columns.
		/// </summary>
		public void Init(string layoutKey, GridControlEx grid, bool isReport, string viewName)
		{
			LayoutKey = layoutKey;
			Grid = grid;
			grid.PrimaryView.IsViewLoading = true;
			try
			{
				IsViewLoaded = viewName == PreDefinedSpecialView.Instance.PreviousView && Utility.LoadGridLayout(layoutKey, layoutKey, grid);
			}
			finally
			{
				grid.PrimaryView.IsViewLoading = false;
			}
			ViewName = IsViewLoaded ? viewName : StandardView;
		}

		public void Save()
		{
			if (Grid != null && LayoutKey != null)
				Utility.SaveGridLayout(null, LayoutKey, Grid);
		}
	}
}
