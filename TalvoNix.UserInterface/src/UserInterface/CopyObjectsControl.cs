using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// One tab of the copy dialog: the grid of the objects that can be copied, and a box
	/// counting the new and modified ones (total and selected) with a button each to tick or
	/// untick them all.
	/// </summary>
	public partial class CopyObjectsControl : UserControl
	{
		public CopyObjectsControl()
		{
			InitializeComponent();
		}
	}
}
