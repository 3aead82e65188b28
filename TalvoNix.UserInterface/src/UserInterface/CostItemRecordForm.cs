namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The designer base of the cost item record window (CostItemDialog). It stands here, not
	/// beside its dialog, because the options window looks for open cost item windows by it.
	/// </summary>
	public partial class CostItemRecordForm : HDBaseForm, ICaptionController
	{
		public CostItemRecordForm()
		{
			InitializeComponent();
		}

		protected const string TabTitleDetail = "Detail";
		protected const string TabTitlePlug = "Plug";
		protected const string TabTitleQuote = "Quote";

		/// <summary>
		/// Shows or hides the parent and top item rows of the header.
		/// </summary>
		protected void SetCostItemParentsVisible(bool visible)
		{
			headerMain.SetParentsVisible(visible);
		}

		public CaptionController CaptionController
		{
			get { return mCaptionController; }
		}
	}
}
