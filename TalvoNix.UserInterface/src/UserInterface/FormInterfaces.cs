using DevExpress.XtraBars.Docking;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A register window (one that lists the objects of a factory in a grid).
	/// </summary>
	public interface IRegisterForm
	{
	}

	/// <summary>
	/// A window whose panels are docked by a dock manager.
	/// </summary>
	public interface IDockingForm
	{
		DockManager DockManager { get; }
	}
}
