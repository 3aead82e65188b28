namespace TalvoNix.UserInterface
{
	/// <summary>
	/// An object that releases what it holds once, through HDDispose, and tells whether it is
	/// doing so or has done so.
	/// </summary>
	public interface IHDDisposable
	{
		bool IsHDDisposed { get; set; }
		bool IsHDDisposing { get; set; }
		void HDDispose();
	}
}
