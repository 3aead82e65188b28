using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control holding the notes editor of a record window.
	/// </summary>
	public partial class NotesControl : UserControl {
		public NotesControl() {
			InitializeComponent();
		}
	}
}
