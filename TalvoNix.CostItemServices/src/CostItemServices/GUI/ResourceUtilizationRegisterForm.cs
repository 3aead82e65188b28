namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of ResourceUtilizationRegisterDialog: the controls its code fills and reads.
	/// </summary>
	public partial class ResourceUtilizationRegisterForm : SelectionRegister, ICaptionController {
		public ResourceUtilizationRegisterForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
