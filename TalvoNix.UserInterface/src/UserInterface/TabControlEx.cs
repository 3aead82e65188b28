using DevExpress.XtraTab;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The program's tab control; its pages are TabPageEx.
	/// </summary>
	public class TabControlEx : XtraTabControl
	{
	}

	/// <summary>
	/// A page of a TabControlEx, with a tooltip on its tab.
	/// </summary>
	public class TabPageEx : XtraTabPage
	{
		public TabPageEx()
		{
		}

		public TabPageEx(string text) : base(text)
		{
		}
	}
}
