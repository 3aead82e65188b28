using System;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Shows the wait cursor while it lives: new WaitCursor() in a using block.
	/// </summary>
	public class WaitCursor : IDisposable
	{
		private readonly Cursor mPrevious;

		public WaitCursor()
		{
			mPrevious = Cursor.Current;
			SetWaitCursor();
		}

		public void SetWaitCursor()
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		public void SetDefaultCursor()
		{
			Cursor.Current = Cursors.Default;
		}

		public void Dispose()
		{
			Cursor.Current = mPrevious;
		}
	}
}
