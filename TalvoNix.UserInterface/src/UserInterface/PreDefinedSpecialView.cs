namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The names of the views every grid offers besides the saved ones: the standard view (the
	/// grid's own columns), the previous view (the layout the user left the grid with) and the
	/// pay item price category breakdown view.
	/// </summary>
	public class PreDefinedSpecialView
	{
		public const string DisplayView_PayItems_Price_Category_Breakdown_View = "Price Category Breakdown View";

		public static PreDefinedSpecialView Instance { get; } = new PreDefinedSpecialView();

		public string DisplayStandardView
		{
			get { return "Standard View"; }
		}

		public string PreviousView
		{
			get { return "Previous View"; }
		}
	}
}
