using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The program's date editor.
	/// </summary>
	public class DateEditEx : DateEdit
	{
	}

	/// <summary>
	/// A picture box that plays an animated image (GIF) while it is shown.
	/// </summary>
	public class AnimatedPictureBox : PictureBox
	{
	}

	/// <summary>
	/// A dock panel whose tab is drawn in its own colour (TabColor; Color.Empty for the usual one).
	/// </summary>
	public class CustomDockPanel : DockPanel
	{
		public Color TabColor { get; set; } = Color.Empty;
	}

	/// <summary>
	/// The program's rich text editor (notes and descriptions with formatting).
	/// </summary>
	public class RichEditControlEx : DevExpress.XtraRichEdit.RichEditControl
	{
	}

	/// <summary>
	/// The answer of an input box: whether the user pressed OK, and the text entered.
	/// </summary>
	public class InputBoxResult
	{
		public bool OK { get; set; }
		public string Text { get; set; }
	}
}
