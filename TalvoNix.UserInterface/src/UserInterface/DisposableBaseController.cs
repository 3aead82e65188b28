using System;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Base of the controllers of a window: Dispose runs HDDispose once, which releases the
	/// controller's disposable fields (see DisposableUtils). Overrides release their own things
	/// and call the base.
	/// </summary>
	public class DisposableBaseController : IHDDisposable, IDisposable
	{
		public bool IsHDDisposed { get; set; }

		public bool IsHDDisposing { get; set; }

		public virtual void HDDispose()
		{
			DisposableUtils.Dispose(this);
		}

		public void Dispose()
		{
			if (!IsHDDisposed && !IsHDDisposing)
				HDDispose();
		}
	}
}
