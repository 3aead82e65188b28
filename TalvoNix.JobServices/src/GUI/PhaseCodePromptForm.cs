namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the phase code prompt: keep the phase codes from the last code, or regenerate
	/// them from a starting number, with OK and Cancel.
	/// </summary>
	public partial class PhaseCodePromptForm : HDBaseForm {
		public PhaseCodePromptForm(int lastNumber, int defaultStartingNumber) {
			InitializeComponent();
		}
	}
}
