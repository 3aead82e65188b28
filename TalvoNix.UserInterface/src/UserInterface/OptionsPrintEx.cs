using System.Drawing;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Print options of a GridControlEx beyond the view's own: a font used only on paper, and
	/// whether cell fore and back colours are printed.
	/// </summary>
	public class OptionsPrintEx
	{
		public Font CustomFont { get; set; }
		public bool UseForeColor { get; set; } = true;
		public bool UseBackColor { get; set; }
	}
}
