namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PBSDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PBSForm : HDBaseForm, ICaptionController {
		public PBSForm() {
			InitializeComponent();
		}

		/// <summary>
		/// The images of the price breakdown rows, in the order of PBSDialog.ImageIndex: the
		/// PBS items (target price, overheads, costs, markups, profit), then predefined, leaf and
		/// superior cost items.
		/// </summary>
		public static void AddPbsImages(System.Windows.Forms.ImageList imageList) {
			string[] imageNames = {
				"TargetPrice.svg", "BusinessOverhead.svg", "TotalCost.svg", "DirectCostMarkup.svg", "DirectCost.svg",
				"IndirectCostMarkup.svg", "IndirectCost.svg", "JobOverhead.svg", "Profit.svg",
				"CostItemPredefined.svg", "CostItemLeaf.svg", "CostItemSuperior.svg" };
			foreach (string imageName in imageNames)
				imageList.Images.Add(ImageUtility.GetImage(imageName, true));
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
