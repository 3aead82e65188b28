using System.Drawing.Printing;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The paper and orientation a grid was last printed with; IsDefault until the user chose them.
	/// </summary>
	public class PageSettingsEx
	{
		private PaperKind mPaperKind = PaperKind.Letter;
		private bool mLandscape = true;

		public bool IsDefault { get; private set; } = true;

		public PaperKind PaperKind
		{
			get { return mPaperKind; }
			set { mPaperKind = value; IsDefault = false; }
		}

		public bool Landscape
		{
			get { return mLandscape; }
			set { mLandscape = value; IsDefault = false; }
		}
	}
}
