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
			IsViewLoaded = loadView && Utility.LoadGridLayout(tableName ?? layoutKey, layoutKey, grid);
		}

		public void Save()
		{
			if (Grid != null && LayoutKey != null)
				Utility.SaveGridLayout(null, LayoutKey, Grid);
		}
	}
}
